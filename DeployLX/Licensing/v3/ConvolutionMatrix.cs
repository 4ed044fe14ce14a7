/*
 * Describes a convolution kernel as an integer weight grid with a divisor, an offset and a clamp
 * flag, and builds five 3x3 presets once in the static constructor; nothing here applies a kernel
 * to data.
 */
namespace DeployLX.Licensing.v3
{
    internal struct ConvolutionMatrix
    {
        public readonly static ConvolutionMatrix Identity;
        public readonly static ConvolutionMatrix BoxBlur;
        public readonly static ConvolutionMatrix Sharpen;
        public readonly static ConvolutionMatrix EdgeDetect;
        public readonly static ConvolutionMatrix HorizontalEdge;
        /// <summary>
        /// Copies and clones share this array reference, so writing into one instance's kernel
        /// changes every copy.
        /// </summary>
        public readonly int[,] Kernel;
        public readonly int Divisor;
        public readonly int Offset;
        /// <summary>
        /// Derived from the array's upper bounds, so a 3x3 kernel gives Rows 3 and Columns 3.
        /// </summary>
        public readonly int Rows;
        public readonly int Columns;
        public readonly bool Clamp;
        public ConvolutionMatrix(int[,] kernel, int divisor, int offset)
        {
            this.Kernel = kernel;
            this.Divisor = divisor;
            this.Offset = offset;
            this.Rows = kernel.GetUpperBound(0) + 1;
            this.Columns = kernel.GetUpperBound(1) + 1;
            this.Clamp = false;
        }
        public ConvolutionMatrix(int[,] kernel, int divisor, int offset, bool clamp)
        {
            this.Kernel = kernel;
            this.Divisor = divisor;
            this.Offset = offset;
            this.Rows = kernel.GetUpperBound(0) + 1;
            this.Columns = kernel.GetUpperBound(1) + 1;
            this.Clamp = clamp;
        }
        public ConvolutionMatrix(ConvolutionMatrix source)
        {
            this.Kernel = source.Kernel;
            this.Divisor = source.Divisor;
            this.Offset = source.Offset;
            this.Rows = source.Rows;
            this.Columns = source.Columns;
            this.Clamp = source.Clamp;
        }
        public ConvolutionMatrix Clone()
        {
            return new ConvolutionMatrix(this);
        }
        static ConvolutionMatrix()
        {
            // Only the centre cell is set; the other eight stay zero by array default.
            int[,] values = new int[3, 3];
            values[1, 1] = 1;
            Identity = new ConvolutionMatrix(values, 1, 0);
            // Weights sum to 9 and Sharpen's to 11 - 8 = 3, matching each divisor, while both edge
            // presets sum to zero and use offset 127.
            BoxBlur = new ConvolutionMatrix(new int[,] { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } }, 9, 0);
            Sharpen = new ConvolutionMatrix(new int[,] { { 0, -2, 0 }, { -2, 11, -2 }, { 0, -2, 0 } }, 3, 0);
            EdgeDetect = new ConvolutionMatrix(new int[,] { { -1, 0, -1 }, { 0, 4, 0 }, { -1, 0, -1 } }, 1, 127);
            HorizontalEdge = new ConvolutionMatrix(new int[,] { { 1, 1, 1 }, { 0, 0, 0 }, { -1, -1, -1 } }, 1, 127);
        }
    }
}
