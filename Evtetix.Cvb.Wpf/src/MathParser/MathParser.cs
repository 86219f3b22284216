/*
 * Defines the math parser's exceptions: a base type that only its subclasses can construct, and
 * four subclasses that each pass a default message when the caller supplies none.
 */
using System;

namespace Evtetix.Cvb.Wpf.MathParser
{
	internal class MathParserException : Exception
	{
		/// <summary>
		/// Protected, so a plain base instance can never be created on its own.
		/// </summary>
		protected MathParserException(string message) : base(message) { }
	}
	internal class CouldNotParseExpressionException : MathParserException
	{
		public CouldNotParseExpressionException(string message = "Could not parse the expression") : base(message) { }
	}
	internal class MismatchedParenthesisException : MathParserException
	{
		public MismatchedParenthesisException(string message = "Mismatched parenthesis") : base(message) { }
	}
	internal class NoSuchFunctionException : MathParserException
	{
		public NoSuchFunctionException(string message = "Undefined function") : base(message) { }
	}
	internal class NoSuchVariableException : MathParserException
	{
		public NoSuchVariableException(string message = "Undefined variable") : base(message) { }
	}
}
