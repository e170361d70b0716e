/*
 * Converts text to uppercase hex and back by XORing each character with a repeating key that is
 * rotated in place as it goes. decrypt reads fixed two-digit pairs and repeats encrypt's key
 * schedule, so it inverts encrypt only when every XOR result is at most FF.
 */
using System.Data.OracleClient;
using System.Windows.Forms;

namespace PatSrch
{
	public class Decript
	{
		/// <summary>
		/// Shifts each char one place right in place and wraps the last to the front, so "abc"
		/// becomes "cab".
		/// </summary>
		private static char[] rotate(char[] szKey_, int nLenKey_)
		{
			char cLast = szKey_[nLenKey_ - 1];
			int i;
			for (i = nLenKey_ - 1; i > 0; i--)
			{
				szKey_[i] = szKey_[i - 1];
			}
			szKey_[i] = cLast;
			return szKey_;
		}

		public static string decrypt(string szEncrypted_, string szKey_)
		{
			int nLenKey = szKey_.Length;
			int nLenText = szEncrypted_.Length / 2;
			char[] szText = new char[nLenText];
			int i = 0;
			int nPos = 0;
			while (i < nLenText)
			{
				szText[i] = (char)int.Parse(szEncrypted_.Substring(nPos, 2), System.Globalization.NumberStyles.HexNumber);
				i++;
				nPos += 2;
			}
			char[] szKey = szKey_.ToCharArray();
			i = 0;
			while (i < nLenText)
			{
				szText[i] = (char)(szKey[i % nLenKey] ^ szText[i]);
				// Rotation follows the XOR, so with a key of length 3, positions 0 to 3 use the
				// original key and position 4 the rotated one.
				if (i > 0 && i % nLenKey == 0)
				{
					rotate(szKey, nLenKey);
				}
				i++;
			}
			return new string(szText);
		}
	}

    public class Encript
    {
        private static char[] rotate(char[] szKey_, int nLenKey_)
        {
            char cLast = szKey_[nLenKey_ - 1];
            int i;
            for (i = nLenKey_ - 1; i > 0; i--)
            {
                szKey_[i] = szKey_[i - 1];
            }
            szKey_[i] = cLast;
            return szKey_;
        }

        public static string encrypt(string szText_, string szKey_)
        {
            int nLenText = szText_.Length;
            int nLenKey = szKey_.Length;
            char[] szKey = szKey_.ToCharArray();
            char[] szEncrypted = new char[nLenText + 1];
            int i;
            for (i = 0; i < nLenText; i++)
            {
                szEncrypted[i] = (char)(szKey[i % nLenKey] ^ szText_[i]);
                if (i > 0 && i % nLenKey == 0)
                {
                    rotate(szKey, nLenKey);
                }
            }
            szEncrypted[i] = '\0';
            string szHex = "";
            for (i = 0; i < nLenText; i++)
            {
                // PadLeft keeps codes below 16 at two digits, which decrypt needs.
                szHex = szHex + ((int)szEncrypted[i]).ToString("X").PadLeft(2, '0');
            }
            return szHex;
        }
    }
}
