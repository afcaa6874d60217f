// Stand-in for the Signal Studio host framework: I/Q files in text form.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SignalStudio.Engine
{
    /// <summary>
    /// A file of complex I/Q samples.
    /// </summary>
    public abstract class IQFile
    {
        protected IQFile(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>The file (the first one, for a pair of files).</summary>
        public string FileName { get; }

        public abstract void WriteComplex64(Complex[] samples);

        public abstract Complex[] ReadComplex64();

        protected static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        protected static double Parse(string text)
        {
            return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A text file (.txt, .csv) with one "I,Q" pair a line.
    /// </summary>
    public class IQTextFile : IQFile
    {
        public IQTextFile(string fileName)
            : base(fileName)
        {
        }

        public override void WriteComplex64(Complex[] samples)
        {
            File.WriteAllLines(FileName, samples.Select(s => Format(s.Real) + "," + Format(s.Imaginary)));
        }

        public override Complex[] ReadComplex64()
        {
            return File.ReadAllLines(FileName)
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(','))
                .Select(fields => new Complex(Parse(fields[0]), Parse(fields[1])))
                .ToArray();
        }
    }

    /// <summary>
    /// Two text files, I in the first and Q in the second, one value a line.
    /// </summary>
    public class IQTwoTextFiles : IQFile
    {
        private readonly string qFileName;

        /// <summary>The two files, separated by a comma: "i.txt,q.txt".</summary>
        public IQTwoTextFiles(string commaSeparatedFiles)
            : base(commaSeparatedFiles.SplitByComma()[0])
        {
            qFileName = commaSeparatedFiles.SplitByComma()[1];
        }

        public override void WriteComplex64(Complex[] samples)
        {
            File.WriteAllLines(FileName, samples.Select(s => Format(s.Real)));
            File.WriteAllLines(qFileName, samples.Select(s => Format(s.Imaginary)));
        }

        public override Complex[] ReadComplex64()
        {
            var i = ReadValues(FileName);
            var q = ReadValues(qFileName);
            if (i.Length != q.Length)
            {
                throw new InvalidDataException("The I file has " + i.Length + " values and the Q file " + q.Length + ".");
            }

            return i.Zip(q, (re, im) => new Complex(re, im)).ToArray();
        }

        private static double[] ReadValues(string fileName)
        {
            return File.ReadAllLines(fileName).Where(line => line.Trim().Length > 0).Select(Parse).ToArray();
        }
    }
}
