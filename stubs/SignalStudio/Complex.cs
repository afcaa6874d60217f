// Stand-in for the Signal Studio host framework: an I/Q sample.
namespace SignalStudio
{
    /// <summary>
    /// One complex I/Q sample.
    /// </summary>
    public struct Complex
    {
        public double Real;
        public double Imaginary;

        public Complex(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }
    }
}
