/*
 * Scores how much an ROI stands out in an 8-bit image as a percentage contrast between its darkest
 * and brightest pixels. Process locks the bitmap read-only and stores CalcContrast's result in
 * workParam.ResultValue. CalcContrast builds a histogram of the ROI pixels, averages the darkest
 * and the brightest 5 percent by count, and combines the two means as (object - background) /
 * (object + background) * 100. PresenceEdge holds no logic.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using ImageLib.Params;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using System.Windows.Forms;

namespace ImageLib.Algorithm
{
    public class PresenceEdge
    {
        public PresenceEdge()
        {
            
        }
    }

    public class PresenceContrast
    {
        


        unsafe private int CalcContrast(byte* ptrSrc, Work workParam, int nWidth, int nHeight, int nStride)
        {
            int j, i, k;
            int backGroundLayer = 0;
            int objectLayer = 0;
            double contrast = 0;
            int[] pixelHisto = new int[256];

            int totalPixelCount = nWidth * nHeight;

            int counterPixel = 0;
            int backGroundRank = 0;

            int objectRank = 0;

            // The 5 percent is of the whole image, not of the ROI; a 640x480 image gives 15360.
            int offPixelCount = totalPixelCount * 5/100;

            int pixelCount = 0;

            switch (workParam.SingleROI.Type)
            {
                case ROI_TYPE.RECTANGLE:
                case ROI_TYPE.POLYGON:
                    List<Point>[] listPointInRect = PointInPolygon.ListPointInPolygon(workParam.SingleROI.AlignedPixelPoints, workParam.SingleROI.AlignedPixelPointsBound);

                    // The row lists are read for every image row, so they must span nHeight rows;
                    // each pair gives inclusive start and end X.
                    for (j = 0; j < nHeight; j++)
                    {
                        List<Point> listPointRow = listPointInRect[j];

                        for (int s = 0; s < listPointRow.Count; s += 2)
                        {
                            int endPoint = listPointRow[s + 1].X;

                            i = listPointRow[s].X;

                            while (i <= endPoint)
                            {
                                byte brightness = ptrSrc[j * nStride + i];
                                pixelHisto[brightness]++;

                                i++;
                            }
                        }

                    }
                    break;

                case ROI_TYPE.CIRCLE:
                    int centerX = nWidth / 2;
                    int centerY = nHeight / 2;
                    // Centred on the image, not the ROI, with radius half the bound's width;
                    // unlike the flood fill, pixels at exactly the radius are included.
                    int radius = workParam.SingleROI.AlignedPixelPointsBound.Width / 2;

                    for (j = 0; j < nHeight; j++)
                    {
                        for (i = 0; i < nWidth; i++)
                        {
                            double d = Math.Sqrt((centerX - i) * (centerX - i) + (centerY - j) * (centerY - j));

                            if (d <= radius)
                            {
                                byte pixelValue = ptrSrc[j * nStride + i];
                                pixelHisto[pixelValue]++;
                            }
                        }
                    }
                    break;
            }

            // tinh gia tri xam trung binh cua vung nen
            for (k = 1; k < 256; k++)
            {
                // Level 0 is skipped, so black pixels never count towards the background;
                // backGroundRank becomes the first level at which the running count passes
                // offPixelCount.
                counterPixel = counterPixel + pixelHisto[k];

                if (counterPixel > offPixelCount)
                {
                    backGroundRank = k;
                    break;
                }
            }

            // The background mean is the count-weighted average of levels 1 to backGroundRank in
            // integer division; if the count never passes the limit, the mean is set to 1.
            if (backGroundRank != 0)
            {
                for (k = 1; k <= backGroundRank; k++)
                {
                    if (pixelHisto[k] != 0)
                    {
                        backGroundLayer += pixelHisto[k] * k;
                        pixelCount += pixelHisto[k];
                    }
                }

                if (pixelCount == 0)
                {
                    return 0;
                }

                backGroundLayer /= pixelCount;
            }
            else
            {
                backGroundLayer = 1;
            }

            counterPixel = 0;
            // Both tallies restart so the object mean counts only its own pixels.
            pixelCount = 0;
            // tinh gia tri xam trung binh cua vung doi tuong
            for (k = 255; k >= 0; k--)
            {
                // Walking down from 255 mirrors the background walk; level 0 is included here, but
                // a rank found at 0 falls to the else branch just like no rank at all.
                counterPixel = counterPixel + pixelHisto[k];

                if (counterPixel > offPixelCount)
                {
                    objectRank = k;
                    break;
                }
            }

            if (objectRank != 0)
            {
                for (k = 255; k >= objectRank; k--)
                {
                    if (pixelHisto[k] != 0)
                    {
                        objectLayer += pixelHisto[k] * k;
                        pixelCount += pixelHisto[k];
                    }
                }

                objectLayer /= pixelCount;
            }
            else
            {
                objectLayer = 1;
            }

            if ((objectLayer + backGroundLayer) == 0)
            {
                contrast = 0;
            }
            else
            {
                // Example: background mean 20 and object mean 220 give 200 / 240 * 100 = 83.3,
                // returned as 83.
                contrast = (double)(objectLayer - backGroundLayer) / (double)(objectLayer + backGroundLayer) * 100;
            }

            return (int)contrast;
        }

        
        unsafe public ERROR_MESSAGE Process(Bitmap originImage, Work workParam)
        {
            if (originImage == null)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_NULL;
            }
            int width = originImage.Width;
            int height = originImage.Height;


            #region check bitmap size
            if ((originImage.Width <= 0) || (originImage.Height <= 0))
            {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }
            #endregion


            int stride;


            BitmapData srcData = originImage.LockBits(
                new Rectangle(0, 0, originImage.Width, originImage.Height), ImageLockMode.ReadOnly, originImage.PixelFormat);


            stride = srcData.Stride;
            byte* ptrSrc = (byte*)srcData.Scan0.ToPointer();


            // Width and height are the whole bitmap's, so the ROI point lists are read in image
            // coordinates.
            workParam.ResultValue = CalcContrast(ptrSrc, workParam, width, height, stride);

            


            originImage.UnlockBits(srcData);
            return ERROR_MESSAGE.ERROR_NONE;
        }
    }
}
