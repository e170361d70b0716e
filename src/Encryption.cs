using System.Data.OracleClient;
using System.Windows.Forms;

namespace PatSrch
{
	public class Decript
	{
		private static char[] rotate(char[] szKey_, int nLenKey_)
		{
			int num = nLenKey_;
			char c = szKey_[num - 1];
			int num2;
			for (num2 = num - 1; num2 > 0; num2--)
			{
				szKey_[num2] = szKey_[num2 - 1];
			}
			szKey_[num2] = c;
			return szKey_;
		}

		public static string decrypt(string szEncrypted_, string szKey_)
		{
			int length = szKey_.Length;
			char[] array3 = new char[(int)((double)szEncrypted_.Length / 2.0)];
			int length2 = (int)((double)szEncrypted_.Length / 2.0);
			int i = 0;
			int num = 0;
			while (i < length2)
			{
				string s = szEncrypted_.ToString().Substring(num, 2);
				int num2 = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
				array3[i] = (char)num2;
				i++;
				num += 2;
			}
			char[] array4 = szKey_.ToCharArray();
			i = 0;
			while (i < length2)
			{
				int num2 = (int)(array4[i % length] ^ array3[i]);
				array3[i] = (char)num2;
				if (i > 0 && i % length == 0)
				{
					PatSrch.Decript.rotate(array4, length);
				}
				i++;
			}
			return new string(array3);
		}
	}

    public class Encript
    {
        private static char[] rotate(char[] szKey_, int nLenKey_)
        {
            int num = nLenKey_;
            char c = szKey_[num - 1];
            int num2;
            for (num2 = num - 1; num2 > 0; num2--)
            {
                szKey_[num2] = szKey_[num2 - 1];
            }
            szKey_[num2] = c;
            return szKey_;
        }

        public static string encrypt(string szText_, string szKey_)
        {
            int length = szText_.Length;
            int length2 = szKey_.Length;
            char[] array = szKey_.ToCharArray();
            char[] array2 = new char[length + 1];
            int num;
            for (num = 0; num < length; num++)
            {
                int num2 = (int)(array[num % length2] ^ szText_[num]);
                array2[num] = (char)num2;
                if (num > 0 && num % length2 == 0)
                {
                    PatSrch.Encript.rotate(array, length2);
                }
            }
            array2[num] = "\0".ToCharArray()[0];
            string text = "";
            for (num = 0; num < length; num++)
            {
                int num2 = (int)array2[num];
                string text2 = text;
                text = text2 + num2.ToString("X").PadLeft(2, '0');
            }
            return text;
        }
    }
}
