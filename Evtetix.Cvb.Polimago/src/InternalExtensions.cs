using System.Linq;
using System.Text;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Provides some extension methods which are used internally.
    /// </summary>
    internal static class InternalExtensions
    {
        public const int PreprocessingMaxLength = 15;
        public const string PreprocessingValidCharacters = "pas+";

        /// <summary>
        /// Returns a string of letters encoding the processing of the model image which were used
        /// to create the feature map.
        /// </summary>
        public static unsafe string GetPreprocessing(this TFeatureMapInternal fm)
        {
            // Reads at most 16 bytes starting at the first code field. The pointer never steps
            // past a zero byte, so nothing after the first zero is appended.
            sbyte* codeByte = (sbyte*)&fm.PreproCodePart1;
            var stb = new System.Text.StringBuilder(PreprocessingMaxLength + 1);
            for (int i = 0; i < (PreprocessingMaxLength + 1); ++i)
            {
                if (*codeByte != 0)
                    stb.Append((char)*codeByte++);
            }
            return stb.ToString();
        }
    }
}
