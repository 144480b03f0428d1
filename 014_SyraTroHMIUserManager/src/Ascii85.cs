using System;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace SyraTro.HMI.UserManager
{
    /// <summary>
    /// writes and reads the user files, as plain xml or, when coded, as standard Ascii85 text
    /// (4 bytes to 5 characters '!'..'u', 'z' for 4 zero bytes, framed by "&lt;~" and "~&gt;")
    /// </summary>
    public class Ascii85
    {
        private readonly string _fileName;

        public Ascii85(string fileName)
        {
            _fileName = fileName;
        }

        public void Encode(XDocument doc, bool coded)
        {
            if (!coded)
            {
                doc.Save(_fileName);
                return;
            }

            MemoryStream ms = new MemoryStream();
            doc.Save(ms);
            byte[] data = ms.ToArray();
            StringBuilder sb = new StringBuilder("<~");
            for (int i = 0; i < data.Length; i += 4)
            {
                int n = Math.Min(4, data.Length - i);
                uint value = 0;
                for (int j = 0; j < 4; j++)
                {
                    value = (value << 8) | (j < n ? data[i + j] : (byte)0);
                }
                if (n == 4 && value == 0)
                {
                    sb.Append('z');
                    continue;
                }
                char[] group = new char[5];
                for (int j = 4; j >= 0; j--)
                {
                    group[j] = (char)('!' + value % 85);
                    value /= 85;
                }
                sb.Append(group, 0, n + 1);
            }
            sb.Append("~>");
            File.WriteAllText(_fileName, sb.ToString(), Encoding.ASCII);
        }

        public MemoryStream Decode(bool coded)
        {
            if (!coded)
            {
                return new MemoryStream(File.ReadAllBytes(_fileName));
            }

            string text = File.ReadAllText(_fileName, Encoding.ASCII).Trim();
            if (text.StartsWith("<~"))
            {
                text = text.Substring(2);
            }
            int end = text.IndexOf("~>");
            if (end >= 0)
            {
                text = text.Substring(0, end);
            }

            MemoryStream ms = new MemoryStream();
            uint value = 0;
            int count = 0;
            foreach (char c in text)
            {
                if (char.IsWhiteSpace(c))
                {
                    continue;
                }
                if (c == 'z' && count == 0)
                {
                    ms.Write(new byte[4], 0, 4);
                    continue;
                }
                if (c < '!' || c > 'u')
                {
                    throw new FormatException("invalid Ascii85 character in " + _fileName);
                }
                value = value * 85 + (uint)(c - '!');
                if (++count == 5)
                {
                    WriteBytes(ms, value, 4);
                    value = 0;
                    count = 0;
                }
            }
            if (count == 1)
            {
                throw new FormatException("invalid Ascii85 end in " + _fileName);
            }
            if (count > 0)
            {
                // a last group of n+1 characters is padded with 'u' and gives n bytes
                for (int j = count; j < 5; j++)
                {
                    value = value * 85 + 84;
                }
                WriteBytes(ms, value, count - 1);
            }
            ms.Position = 0;
            return ms;
        }

        private static void WriteBytes(MemoryStream ms, uint value, int n)
        {
            for (int j = 0; j < n; j++)
            {
                ms.WriteByte((byte)(value >> (24 - 8 * j)));
            }
        }
    }
}
