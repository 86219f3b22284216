/*
 * Evaluates arithmetic text by recursive descent. Parse resets a shared cursor (_text, _pos), then
 * ParseSum handles + and -, ParseProduct handles * and /, ParseUnary handles a leading minus, and
 * ParsePrimary reads numbers, parentheses, variables and function calls. Each level calls the next
 * tighter one, which gives the usual precedence. Accept skips whitespace before comparing, so
 * spaces may appear between any tokens. The cursor lives on the instance, so one Parse must finish
 * before another starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Evtetix.Cvb.Wpf.MathParser
{
	/// <summary>
	/// Evaluates arithmetic expressions such as "v0*2+max(v1, 3)": numbers, variables added with
	/// <see cref="AddVariable"/>, + - * /, a leading minus, parentheses and the functions of
	/// <see cref="Math"/> that take and return doubles (names are case-insensitive).
	/// </summary>
	internal class Parser
	{
		/// <summary>
		/// Keys ignore case, so "V0" and "v0" name the same variable, and adding a name again
		/// overwrites its value.
		/// </summary>
		private readonly Dictionary<string, double> _variables = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
		private string _text;
		private int _pos;

		public void AddVariable(string name, double value)
		{
			_variables[name] = value;
		}

		public double Parse(string expression)
		{
			_text = expression;
			_pos = 0;
			var value = ParseSum();
			SkipSpaces();
			// Text left over after a complete sum is an error: "1)" throws
			// MismatchedParenthesisException, and "1 2" throws CouldNotParseExpressionException.
			if (_pos < _text.Length)
				throw _text[_pos] == ')' ? (MathParserException)new MismatchedParenthesisException() : new CouldNotParseExpressionException();
			return value;
		}

		private void SkipSpaces()
		{
			while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
				_pos++;
		}

		private bool Accept(char c)
		{
			SkipSpaces();
			if (_pos < _text.Length && _text[_pos] == c)
			{
				_pos++;
				return true;
			}
			return false;
		}

		private double ParseSum()
		{
			var value = ParseProduct();
			while (true)
			{
				// The loop folds from the left, so "2-3-4" becomes (2-3)-4 = -5, not 2-(3-4) = 3.
				if (Accept('+')) value += ParseProduct();
				else if (Accept('-')) value -= ParseProduct();
				else return value;
			}
		}

		private double ParseProduct()
		{
			var value = ParseUnary();
			while (true)
			{
				if (Accept('*')) value *= ParseUnary();
				else if (Accept('/')) value /= ParseUnary();
				else return value;
			}
		}

		private double ParseUnary()
		{
			// The minus recurses, so "--2" is 2. Because unary binds tighter than * and /, "-2*3"
			// is (-2)*3.
			return Accept('-') ? -ParseUnary() : ParsePrimary();
		}

		private double ParsePrimary()
		{
			if (Accept('('))
			{
				var value = ParseSum();
				if (!Accept(')'))
					throw new MismatchedParenthesisException();
				return value;
			}

			SkipSpaces();
			var start = _pos;
			if (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
			{
				// Only digits and dots are scanned, with no exponent. "1.2.3" fails TryParse and
				// throws, and "1e5" stops after "1", leaving "e5" for Parse to reject.
				while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
					_pos++;
				double number;
				if (!double.TryParse(_text.Substring(start, _pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					throw new CouldNotParseExpressionException();
				return number;
			}

			// A name can't begin with a digit, because digits were taken as a number above.
			while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
				_pos++;
			if (_pos == start)
				throw new CouldNotParseExpressionException();
			var name = _text.Substring(start, _pos - start);

			// A name without a following '(' is a variable lookup.
			if (!Accept('('))
			{
				double value;
				if (!_variables.TryGetValue(name, out value))
					throw new NoSuchVariableException();
				return value;
			}

			var args = new List<object>();
			if (!Accept(')'))
			{
				do args.Add(ParseSum()); while (Accept(','));
				if (!Accept(')'))
					throw new MismatchedParenthesisException();
			}
			// Picks the first Math method whose name matches and whose return type and parameters
			// are all double, with as many parameters as there are arguments. For example,
			// "max(v1, 3)" finds Math.Max(double, double). A wrong argument count gives
			// NoSuchFunctionException.
			var function = typeof(Math).GetMethods().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
				&& m.ReturnType == typeof(double) && m.GetParameters().Length == args.Count
				&& m.GetParameters().All(p => p.ParameterType == typeof(double)));
			if (function == null)
				throw new NoSuchFunctionException();
			return (double)function.Invoke(null, args.ToArray());
		}
	}
}
