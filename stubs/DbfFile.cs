// Stand-in for the dBase library that the program calls (no registry serves it): reads the header
// of a dBase III table and appends records to it, with only the members the program calls.
using System;

namespace ElbeTor
{
    class DbfHeader
    {
        public int RecordCount, HeaderLength, RecordLength;
        public System.Collections.Generic.List<int> Widths = new System.Collections.Generic.List<int>();
    }

    class DbfRecord
    {
        private System.Collections.Generic.List<int> widths;
        public byte[] Data;

        public DbfRecord(DbfHeader header)
        {
            widths = header.Widths;
            Data = new byte[header.RecordLength];
            Array.Fill(Data, (byte)' ');
        }

        public string this[int column]
        {
            set
            {
                int offset = 1;
                for (int i = 0; i < column; i++)
                {
                    offset += widths[i];
                }
                byte[] b = System.Text.Encoding.Latin1.GetBytes(value);
                Array.Copy(b, 0, Data, offset, Math.Min(b.Length, widths[column]));
            }
        }
    }

    class DbfFile
    {
        private System.IO.FileStream stream;
        public DbfHeader Header;

        public void Open(string path, System.IO.FileMode mode)
        {
            stream = new System.IO.FileStream(path, mode);
            byte[] h = new byte[32];
            stream.ReadExactly(h);
            Header = new DbfHeader();
            Header.RecordCount = BitConverter.ToInt32(h, 4);
            Header.HeaderLength = BitConverter.ToUInt16(h, 8);
            Header.RecordLength = BitConverter.ToUInt16(h, 10);
            while (stream.ReadByte() != 0x0D)
            {
                stream.ReadExactly(h, 1, 31);
                Header.Widths.Add(h[16]);
            }
        }

        public void Write(DbfRecord record)
        {
            stream.Position = Header.HeaderLength + (long)Header.RecordCount * Header.RecordLength;
            stream.Write(record.Data);
            stream.WriteByte(0x1A);
            Header.RecordCount++;
            stream.Position = 4;
            stream.Write(BitConverter.GetBytes(Header.RecordCount));
        }

        public void Close()
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
        }
    }
}
