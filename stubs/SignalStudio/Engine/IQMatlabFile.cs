// Stand-in for the Signal Studio host framework: I/Q in MATLAB MAT-files (level 5, uncompressed).
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace SignalStudio.Engine
{
    /// <summary>
    /// A MAT-file (level 5, uncompressed, little-endian) holding a complex double vector under a variable name.
    /// </summary>
    public class IQMatlabFile : IQFile
    {
        private const int MiInt8 = 1;
        private const int MiInt32 = 5;
        private const int MiUInt32 = 6;
        private const int MiDouble = 9;
        private const int MiMatrix = 14;
        private const int MiCompressed = 15;
        private const int MxDoubleClass = 6;
        private const int ComplexFlag = 0x0800;

        public IQMatlabFile(string fileName)
            : this(fileName, string.Empty)
        {
        }

        /// <summary>
        /// The file and its variable. An empty name writes under the file name's stem and reads the first variable.
        /// </summary>
        public IQMatlabFile(string fileName, string variableName)
            : base(fileName)
        {
            VariableName = variableName ?? string.Empty;
        }

        public string VariableName { get; }

        /// <summary>Writes the samples as one complex column vector.</summary>
        public override void WriteComplex64(Complex[] samples)
        {
            var name = Encoding.ASCII.GetBytes(VariableName.Length > 0 ? VariableName : ValidName(Path.GetFileNameWithoutExtension(FileName)));

            var matrix = new MemoryStream();
            var m = new BinaryWriter(matrix);
            WriteElement(m, MiUInt32, BitConverter.GetBytes(MxDoubleClass | ComplexFlag).Concat(BitConverter.GetBytes(0)).ToArray());
            WriteElement(m, MiInt32, BitConverter.GetBytes(samples.Length).Concat(BitConverter.GetBytes(1)).ToArray());
            WriteElement(m, MiInt8, name);
            WriteElement(m, MiDouble, samples.SelectMany(s => BitConverter.GetBytes(s.Real)).ToArray());
            WriteElement(m, MiDouble, samples.SelectMany(s => BitConverter.GetBytes(s.Imaginary)).ToArray());

            using (var writer = new BinaryWriter(File.Create(FileName)))
            {
                var text = "MATLAB 5.0 MAT-file, Created on: " + DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture);
                writer.Write(Encoding.ASCII.GetBytes(text.PadRight(116)));
                writer.Write(new byte[8]);
                writer.Write((short)0x0100);
                writer.Write(Encoding.ASCII.GetBytes("IM"));
                WriteElement(writer, MiMatrix, matrix.ToArray());
            }
        }

        /// <summary>Reads the variable (the first one when the name is empty) as complex samples.</summary>
        public override Complex[] ReadComplex64()
        {
            using (var reader = new BinaryReader(File.OpenRead(FileName)))
            {
                var header = reader.ReadBytes(128);
                if (header.Length < 128 || header[126] != 'I' || header[127] != 'M')
                {
                    throw new InvalidDataException(FileName + " is not a little-endian level 5 MAT-file.");
                }

                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var data = ReadElement(reader, out var type);
                    if (type == MiCompressed)
                    {
                        throw new NotSupportedException(FileName + " is compressed; save it uncompressed (save -v6).");
                    }

                    if (type == MiMatrix)
                    {
                        var samples = ReadMatrix(data, out var name);
                        if (VariableName.Length == 0 || name == VariableName)
                        {
                            return samples;
                        }
                    }
                }
            }

            throw new InvalidDataException("There is no variable '" + VariableName + "' in " + FileName + ".");
        }

        private Complex[] ReadMatrix(byte[] matrix, out string name)
        {
            using (var reader = new BinaryReader(new MemoryStream(matrix)))
            {
                var flags = ReadElement(reader, out _);
                var dimensions = ReadElement(reader, out _);
                name = Encoding.ASCII.GetString(ReadElement(reader, out _));
                if (flags[0] != MxDoubleClass)
                {
                    throw new NotSupportedException("Variable '" + name + "' in " + FileName + " is not a double array.");
                }

                int count = 1;
                for (int i = 0; i < dimensions.Length; i += 4)
                {
                    count *= BitConverter.ToInt32(dimensions, i);
                }

                var real = ReadDoubles(reader, name, count);
                var imaginary = (BitConverter.ToInt32(flags, 0) & ComplexFlag) != 0 ? ReadDoubles(reader, name, count) : new double[count];
                return real.Zip(imaginary, (re, im) => new Complex(re, im)).ToArray();
            }
        }

        private double[] ReadDoubles(BinaryReader reader, string name, int count)
        {
            var data = ReadElement(reader, out var type);
            if (type != MiDouble || data.Length != 8 * count)
            {
                throw new NotSupportedException("Variable '" + name + "' in " + FileName + " is not stored as doubles.");
            }

            return Enumerable.Range(0, count).Select(i => BitConverter.ToDouble(data, 8 * i)).ToArray();
        }

        /// <summary>Writes a data element: type, byte count, data, padding to 8 bytes.</summary>
        private static void WriteElement(BinaryWriter writer, int type, byte[] data)
        {
            writer.Write(type);
            writer.Write(data.Length);
            writer.Write(data);
            writer.Write(new byte[(8 - data.Length % 8) % 8]);
        }

        /// <summary>Reads a data element, in the normal or the small (4 bytes of data in the tag) format.</summary>
        private static byte[] ReadElement(BinaryReader reader, out int type)
        {
            uint tag = reader.ReadUInt32();
            if (tag >> 16 != 0)
            {
                type = (int)(tag & 0xFFFF);
                var small = reader.ReadBytes(4);
                return small.Take((int)(tag >> 16)).ToArray();
            }

            type = (int)tag;
            int size = reader.ReadInt32();
            var data = reader.ReadBytes(size);
            reader.ReadBytes((8 - size % 8) % 8);
            return data;
        }

        /// <summary>The text made a MATLAB identifier: letters, digits and '_', starting with a letter, at most 63 long.</summary>
        private static string ValidName(string text)
        {
            var name = new string(text.Select(c => c < 128 && (char.IsLetterOrDigit(c) || c == '_') ? c : '_').ToArray());
            if (name.Length == 0 || !char.IsLetter(name[0]))
            {
                name = "x" + name;
            }

            return name.Clip(63);
        }
    }
}
