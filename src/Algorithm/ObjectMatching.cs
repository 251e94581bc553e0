/*
 * Finds the blob in a source image whose pixel count is closest to that of the template's largest
 * blob, then reports where it lies and how alike the two areas are. Both bitmaps are binarized
 * with the same brightness threshold and labelled with FloodFill, first the template and then the
 * source. The chosen blob's centroid, shifted back by half the template size, becomes MatchX and
 * MatchY, and the ratio of the two areas becomes Similarity. The results are also kept in the
 * private fields until the next call.
 */
using ImageLib.EnumType;
using ImageLib.Params;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageLib.Algorithm
{
    public  class ObjectMatching
    {
        /// <summary>
        /// Pixel count of the template's largest labelled blob; it is 0 when the template yields no
        /// label from 1 upward.
        /// </summary>
        private int _templateArea;
        /// <summary>
        /// Pixel count of the chosen source blob; it changes only when a candidate is picked, so a
        /// call that picks none leaves the earlier value in place.
        /// </summary>
        private int _searchArea;
        private double _similarity;
        private Point _ptMatch = new Point();

        /// <summary>
        /// Template Matching을 통해 원본 이미지의 특정 모양과 패턴을 검색한 후, 템플릿 이미지의 중심 좌표를 확인합니다.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="template"></param>
        /// <param name="workParam"></param>
        /// <returns></returns>
        public unsafe ERROR_MESSAGE Process(Bitmap source, Bitmap template, Work workParam)
        {
            // Both bitmaps stay locked from here until the end of Process, because the pointers
            // taken from Scan0 are read during thresholding and labelling.
            BitmapData srcData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, source.PixelFormat);
            BitmapData tmpData = template.LockBits(new Rectangle(0, 0, template.Width, template.Height), ImageLockMode.ReadOnly, template.PixelFormat);
            // Each output buffer has stride × height bytes, so it keeps the same row layout as the
            // bitmap it is built from.
            byte[] tmpByte = new byte[tmpData.Stride * tmpData.Height];
            byte[] srcByte = new byte[srcData.Stride * srcData.Height];
            byte* tmpPixels;
            byte* srcPixels;

            IntPtr ptr = tmpData.Scan0;
            tmpPixels = (byte*)ptr.ToPointer();
            srcPixels = (byte*)srcData.Scan0.ToPointer();

            // One threshold object serves both images, so the template and the source are
            // binarized the same way before their areas are compared.
            Threshold threshold = new Threshold(workParam.BrightThreshold);
            FloodFill filter = new FloodFill();

            fixed (byte* tmpDes = tmpByte)
            {
                threshold.Process(tmpPixels, tmpDes, tmpData.Width, tmpData.Height, tmpData.Stride);
                filter.Process(tmpDes, tmpData.Width, tmpData.Height, tmpData.Stride, 255, workParam.AreaFilterThreshold);

                _templateArea = 0;
                // The loop starts at label 1, so Objects[0] never counts toward the template area.
                for (int i = 1; i < filter.LabelCounts; i++)
                {
                    if (filter.Objects[i].Count > _templateArea)
                        _templateArea = filter.Objects[i].Count;
                }
            }

            int Index = 0;
            filter = new FloodFill();
            _ptMatch = new Point();    // no blob found: no match of an earlier call is reported
            _similarity = 0.0;

            fixed (byte* srcDes = srcByte)
            {
                threshold.Process(srcPixels, srcDes, srcData.Width, srcData.Height, srcData.Stride);
                filter.Process(srcDes, srcData.Width, srcData.Height, srcData.Stride, 255, workParam.AreaFilterThreshold);

                int minArea = Int32.MaxValue;

                // Picks the blob that minimises |template area − blob area|; the strict < keeps
                // the lowest label on a tie. Example: template 400 and blobs of 350, 460 and 450
                // give differences 50, 60 and 50, so the 350-pixel blob wins.
                for (int i = 1; i < filter.LabelCounts; i++)
                {
                    int currValue = Math.Abs(_templateArea - filter.Objects[i].Count);
                    if (currValue < minArea)
                    {
                        minArea = currValue;
                        Index = i;

                        _searchArea = filter.Objects[i].Count;
                    }
                }
            }

            // Index stays 0 when no label from 1 upward exists, so the match point and similarity
            // keep their reset values.
            if (Index > 0 && filter.Objects[Index].Count > 0)
            {
                _ptMatch = new Point();

                for (int i = 0; i < filter.Objects[Index].Count; i++)
                {
                    _ptMatch.X += filter.Objects[Index][i].X;
                    _ptMatch.Y += filter.Objects[Index][i].Y;
                }

                // Integer division truncates the centroid, so a sum of 1001 over 10 pixels gives
                // 100.
                _ptMatch.X = _ptMatch.X / filter.Objects[Index].Count;
                _ptMatch.Y = _ptMatch.Y / filter.Objects[Index].Count;

                // Shifting by half the template size gives the top-left corner of a template-sized
                // box centred on the blob. Example: centroid (120, 80) with a 40 × 30 template
                // gives (100, 65).
                _ptMatch.X = _ptMatch.X - (template.Width / 2);
                _ptMatch.Y = _ptMatch.Y - (template.Height / 2);

                // Smaller area over larger keeps the ratio in (0, 1]. Example: 400 against 500
                // gives 0.8, stored below as 80.
                _similarity = _templateArea > _searchArea ? (double)_searchArea / _templateArea : (double)_templateArea / _searchArea;
            }

            workParam.MatchX = _ptMatch.X;
            workParam.MatchY = _ptMatch.Y;
            // Stored as a percentage truncated to an integer.
            workParam.Similarity = (int)(_similarity * 100.0);

            source.UnlockBits(srcData);
            template.UnlockBits(tmpData);

            // Reached on every path, so callers always get ERROR_NONE.
            return ERROR_MESSAGE.ERROR_NONE;
        }
    }
}
