/*
 * Smooths an image with a separable Gaussian. A one-dimensional kernel is built for the given
 * sigma and convolved along each row into the scratch array buf. The same kernel is then convolved
 * along each column, reading from buf and writing to the destination. One overload works on flat
 * row-major int arrays, the other on Frame objects through getData and setData. gkernel and buf
 * are instance fields kept between calls and reallocated only when their length changes, so two
 * blurs on one instance must not overlap.
 */
using System;

namespace MeXCore
{
    public class GaussianBlur
    {
        /// <summary>
        /// Half-width of the kernel in units of sigma: the kernel reaches ceil(2.5 * sigma) taps
        /// either side of the center.
        /// </summary>
        private double sigmaFactor = 2.5;
        

        /// <summary>
        /// Holds the row-pass result between the two passes; its length is width*height.
        /// </summary>
        private int[] buf;
        private double[] gkernel;

        /// <summary>
        /// Normalizing factor of the Gaussian density; it cancels out once GKernel_1D divides by
        /// the kernel sum.
        /// </summary>
        private double sqrt2PI = Math.Sqrt(2 * Math.PI);

        public int ubGaussSmoothing8u(int[] src, 
                                                        int[] dst,
                                                        int width,
                                                        int height,
                                                        double sigma)                                                       
        {
            // Fills gkernel as a side effect and returns its odd length.
            int kernelSize = GKernel_1D(sigma);
            int halfKernelSize = kernelSize / 2;
            

            // Returns -1 when either array is null and 0 after a completed blur.
            if (src == null || dst == null)
            {
                return -1;
            }
            if (buf == null || buf.GetLength(0) != width*height)
            {
                buf = new int[width*height];
            }


            double dCurSum;
            int iTemp;

            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                {
                    {
                        dCurSum = 0;
                        for (int y= 0; y < kernelSize; y++)
                        {
                            // Taps that fall outside the row are skipped and the remaining weights
                            // are not rescaled. Pixels within halfKernelSize of an edge are
                            // therefore weighted by less than 1 in total.
                            if ((y + i - halfKernelSize) >= 0 &&
                                (y + i - halfKernelSize) < width)
                            { 
                                iTemp = (int)(src[j*width + i + y - halfKernelSize]);
                                dCurSum += iTemp * gkernel[y]; 
                            }
                        }            
                        // Adding 0.5 before the int cast rounds non-negative sums to the nearest
                        // integer.
                        buf[j * width + i] = ((int)(dCurSum + 0.5));
                    }
                }

            // The column pass reads the already rounded row results from buf, so each output value
            // is rounded twice.
            for (int i = 0; i < width; i++)
                for (int j = 0; j < height; j++)
                {
                    {
                        dCurSum = 0;
                        for (int y = 0; y < kernelSize; y++)
                        {
                            if ((y + j - halfKernelSize) >= 0 &&
                                (y + j - halfKernelSize) < height)
                            {
                                iTemp = (int)(buf[(j + y - halfKernelSize) * width + i]);
                                dCurSum += iTemp * gkernel[y]; 
                            }
                        }
                        dst[j * width + i] = ((int)(dCurSum + 0.5));
                    }
                }

            return 0;
        }

        public int ubGaussSmoothing8u(Frame src,
                                                       Frame dst,                                                        
                                                       double sigma)
        {
            int height = src.Height;
            int width = src.Width;

            int kernelSize = GKernel_1D(sigma);
            int halfKernelSize = kernelSize / 2;


            if (src == null || dst == null)
            {
                return -1;
            }
            if (buf == null || buf.GetLength(0) != width * height)
            {
                buf = new int[width * height];
            }

            double dCurSum;
            int iTemp;

            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                {
                    dCurSum = 0;
                    for (int y = 0; y < kernelSize; y++)
                    {
                        // Same edge rule as the array overload: out-of-range taps are dropped
                        // without renormalizing.
                        if ((y + i - halfKernelSize) >= 0 && 
                            (y + i - halfKernelSize) < width)
                        {
                            iTemp = src.getData(j, i + y - halfKernelSize);
                            dCurSum += iTemp * gkernel[y];
                        }
                    }
                    buf[j * width + i] = ((int)(dCurSum + 0.5));
                }

            for (int i = 0; i < width; i++)
                for (int j = 0; j < height; j++)
                {
                    dCurSum = 0;
                    for (int y = 0; y < kernelSize; y++)
                    {
                        if ((y + j - halfKernelSize) >= 0 &&
                            (y + j - halfKernelSize) < height)
                        {
                            iTemp =(buf[(j + y - halfKernelSize) * width + i]);
                            dCurSum += iTemp * gkernel[y];
                        }
                    }
                    dst.setData(j,i, ((int)(dCurSum + 0.5)));
                }
            return 0;
        }

        private int GKernel_1D(double sigma)
        {
            // The size is odd and centered on one tap. For sigma = 1, ceil(2.5) = 3, so the kernel
            // has 1 + (3 << 1) = 7 taps and halfKernelSize is 3.
            int kernelSize = 1 + (( (int)(Math.Ceiling(sigmaFactor * sigma)) ) << 1);
            int halfKernelSize = kernelSize >> 1;
            double dSum = 0;

            if (gkernel == null || gkernel.GetLength(0) != kernelSize)
            {
                gkernel = new double[kernelSize];
            }

            // Fills symmetric pairs outward from the center. dSum counts the center once and every
            // other tap twice, which gives the full kernel sum.
            for (int i = 0; i < halfKernelSize + 1; i++)
            {

                gkernel[halfKernelSize - i] = gkernel[halfKernelSize + i] = Gauss_1D(sigma, i);
                dSum += gkernel[halfKernelSize - i] + ((i != 0) ? gkernel[halfKernelSize+i] : 0 );
            }
            // After dividing, the weights add up to 1, so a flat region away from the edges keeps
            // its value.
            for (int i = 0; i < kernelSize; i++)
            {
                gkernel[i] /= dSum;
            }

            return kernelSize;
        }


        private double Gauss_1D(double sigma, double x)
        {
            return System.Math.Exp(-(x * x) / (2 * sigma * sigma)) / (sigma * sqrt2PI);    
        }
        
                
       
    }
}
