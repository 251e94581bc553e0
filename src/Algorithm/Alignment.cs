/*
 * Finds where a template bitmap lies inside a larger search bitmap and how well it fits, working
 * from coarse to fine. Both images are reduced into packed Gaussian pyramids. Each level is turned
 * into a Canny edge map, cut by a threshold and handed to a circular template matcher. The
 * coarsest level is searched over every offset; each finer level, and then the full-resolution
 * images, are searched only in a 5x5 window around twice the previous match. The last match is
 * copied into the caller's Work object and into the Match and Similarity properties, which read
 * zero until Process completes.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Drawing.Imaging;
using ImageLib.EnumType;
using ImageLib.Params;

namespace ImageLib.Algorithm
{
    public class Alignment
    {
        /// <summary>
        /// Template offset of the best match inside the search image, in full-resolution pixels,
        /// from the last completed Process call.
        /// </summary>
        System.Drawing.Point _ptMatch;
        double _similarity;

        #region Properties

        /// <summary>
        /// Stays at (0,0) after an error return, since only a completed Process writes it.
        /// </summary>
        public System.Drawing.Point Match
        {
            get { return _ptMatch; }
        }

        public double Similarity
        {
            get { return _similarity; }
        }

        #endregion

        public Alignment()
        {
            _ptMatch = new System.Drawing.Point();
            _similarity = 0.0;
        }

        /// <summary>
        /// Returns ERROR_IMAGE_SIZE or ERROR_ROI_SIZE before locking anything when sizes are
        /// unusable. Otherwise both bitmaps stay locked for the whole search and are unlocked just
        /// before ERROR_NONE is returned. lookupTables supplies the distance-map and atan2 tables
        /// passed to every matcher call.
        /// </summary>
        public unsafe ERROR_MESSAGE Process(Bitmap searchImage, Bitmap templateImage, Work workParam, LookUpTables lookupTables)
        {
            // 검증
            if (searchImage.Width < 1 || searchImage.Height < 1 || templateImage.Width < 1 || templateImage.Height < 1)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }

            // The template must fit inside the search image on both axes, so every offset range
            // computed below is zero or more.
            if (searchImage.Width < templateImage.Width || searchImage.Height < templateImage.Height)
            {
                return ERROR_MESSAGE.ERROR_ROI_SIZE;
            }

            int l, i;

            // 원본 이미지 
            BitmapData bmDataSearchImg = searchImage.LockBits(new Rectangle(0, 0, searchImage.Width, searchImage.Height), ImageLockMode.ReadWrite, searchImage.PixelFormat);
            // 템플릿 이미지
            BitmapData bmDataTemplateImg = templateImage.LockBits(new Rectangle(0, 0, templateImage.Width, templateImage.Height), ImageLockMode.ReadWrite, templateImage.PixelFormat);

            // These raw pointers are read directly in the full-resolution pass and are valid only
            // while the bits stay locked.
            byte* ptrSearch = (byte*)bmDataSearchImg.Scan0.ToPointer();
            byte* pTemplate = (byte*)bmDataTemplateImg.Scan0.ToPointer();

            int nSearchWidth = searchImage.Width;
            int nSearchHeight = searchImage.Height;
            int nSearchStride = bmDataSearchImg.Stride;

            int nWidth = templateImage.Width;
            int nHeight = templateImage.Height;
            int nStride = bmDataTemplateImg.Stride;


            //01. 포인트 선언 및 할당
            byte[] aryPtrSearch = new byte[nSearchStride * nSearchHeight]; // 가우시안 원본 이미지
            // Both pyramid buffers are sized stride times height of the full image. The levels are
            // stored back to back inside them, each packed with its own width as stride.
            byte[] aryPtrTemplate = new byte[nStride * nHeight]; // 가우시안 템플릿 이미지

            ImagePyramid Search = new ImagePyramid();
            ImagePyramid Template = new ImagePyramid();

            // 템플릿 이미지
            fixed (byte* ptrTemplatePyr = aryPtrTemplate)
            {
                // threshold 50: a level is made only from sides over 50, so the top level keeps 24 px or more.
                // EdgeCanny leaves a level's outer 2 px without edges; a top level of 10 px or less keeps too few to match.
                Template.Process(pTemplate, ptrTemplatePyr, nWidth, nHeight, nStride, 50D);
            }

            // 원본 이미지
            fixed (byte* ptrSearchPyr = aryPtrSearch)
            {
                // The loop below reads Search.Width[l] and Search.Height[l] for every template
                // level, so the search pyramid must have at least Template.Level levels.
                Search.Process(ptrSearch, ptrSearchPyr, nSearchWidth, nSearchHeight, nSearchStride, Template.Level);
            }


            // One matcher serves every level, and its MatchParam keeps the last result, which the
            // next level reads to place its window.
            TemplateMatch match = new TemplateMatch(MATCH_ALGORITHM.MATCH_CIRCULAR);
            Rectangle roi = new Rectangle();  //매칭 진행 영역

            // True only for the coarsest level, the one level scanned over its whole offset range.
            bool bIsFirst = true;                                       // Pyramid를 하기 위한 중간 변수
            int nPrevSearchStartPoint = 0, nNowSearchStartPoint = 0;    // NCC 전 영상에 ROI를 잡기 위해 원본 영상의 피라미드 단계 별로 시작하는 point

            EdgeCanny edge = new EdgeCanny();               // canny edge를 위한 변수
            // This cut at 35 is applied in place to every edge map before matching.
            Threshold edgeThreshold = new Threshold(35);    // canny edge threshold를 위한 변수
            byte[] buffSourceEdge = null;   // edge 데이터를 담을 버퍼 원본영상
            byte[] buffSearchEdge = null;   // edge 데이터를 담을 버퍼 템플릿 영상

            // The arrays are pinned again because pointers from the earlier fixed blocks are valid
            // only inside those blocks.
            fixed (byte* ptrTemplatePyr = aryPtrTemplate)
            fixed (byte* ptrSearchPyr = aryPtrSearch)
            {
                // 피라미드가 존재하는 경우
                if (Template.Level > 0)
                {
                    int nPyrTemplateWidth;
                    int nPyrTemplateHeight;
                    int nPyrSearchWidth;
                    int nPyrSearchHeight;

                    int nPyrMatchWidth;
                    int nPyrMatchHeight;

                    // Walks from the coarsest level (Template.Level - 1) down to level 0. Level 0
                    // is still reduced, since the full-resolution pass after the loop doubles its
                    // match once more.
                    for (l = Template.Level - 1; l >= 0; l--)
                    {
                        nPyrTemplateWidth = Template.Width[l];
                        nPyrTemplateHeight = Template.Height[l];
                        nPyrSearchWidth = Search.Width[l];
                        nPyrSearchHeight = Search.Height[l];

                        // Range of template offsets along each axis at this level; e.g. a 60 px
                        // search level and a 20 px template level give a range of 40.
                        nPyrMatchWidth = Math.Abs(nPyrSearchWidth - nPyrTemplateWidth);
                        nPyrMatchHeight = Math.Abs(nPyrSearchHeight - nPyrTemplateHeight);

                        // Reset on each level because the loop below sums the offsets from zero.
                        nPrevSearchStartPoint = 0;
                        nNowSearchStartPoint = 0;

                        // 첫 스캔
                        if (bIsFirst == true)
                        {
                            // ROI 전체
                            roi = new Rectangle(0, 0, nPyrMatchWidth, nPyrMatchHeight);
                        }
                        // 레벨을 순환하며 스캔
                        else
                        {
                            #region 전 단계 위치 5x5 파악
                            // Doubles the coarser match into this level's scale and starts 2 px
                            // before it; e.g. MatchX 7 gives x1 = 12 and x2 = 17, a 5-wide window
                            // around 14.
                            int x1 = (match.MatchParam.MatchX * 2) - 2;
                            int y1 = (match.MatchParam.MatchY * 2) - 2;
                            int x2 = x1 + 5;
                            int y2 = y1 + 5;

                            // Clipping to 0 and to the offset range keeps the window inside this
                            // level; near an edge the window becomes narrower than 5.
                            if (x1 < 0) x1 = 0;
                            if (y1 < 0) y1 = 0;
                            if (x2 > nPyrMatchWidth) x2 = nPyrMatchWidth;
                            if (y2 > nPyrMatchHeight) y2 = nPyrMatchHeight;

                            roi = new Rectangle(x1, y1, Math.Abs(x2 - x1), Math.Abs(y2 - y1));
                            #endregion
                        }


                        // Edge buffers are packed, one byte per pixel with width as stride,
                        // matching the layout of the pyramid levels.
                        buffSourceEdge = new byte[nPyrSearchWidth * nPyrSearchHeight];
                        buffSearchEdge = new byte[nPyrTemplateWidth * nPyrTemplateHeight];

                        fixed (byte* ptrSourceEdge = buffSourceEdge)
                        fixed (byte* ptrSearchEdge = buffSearchEdge)
                        {
                            // Level l starts after all earlier levels in each packed buffer; e.g.
                            // with levels of 100x80 and 50x40, level 2 begins at 8000 + 2000 =
                            // 10000.
                            for (i = 0; i < l; i++)
                            {
                                nPrevSearchStartPoint += Template.Width[i] * Template.Height[i];
                                nNowSearchStartPoint += Search.Width[i] * Search.Height[i];
                            }

                            byte* pSearchPyr = ptrSearchPyr + nNowSearchStartPoint;
                            byte* pTemplatePyr = ptrTemplatePyr + nPrevSearchStartPoint;

                            // edge detection
                            edge.Process(pSearchPyr, ptrSourceEdge, nPyrSearchWidth, nPyrSearchHeight, nPyrSearchWidth);
                            // Threshold reads and writes the same buffer, so it works in place on
                            // the edge map.
                            edgeThreshold.Process(ptrSourceEdge, ptrSourceEdge, nPyrSearchWidth, nPyrSearchHeight, nPyrSearchWidth);

                            edge.Process(pTemplatePyr, ptrSearchEdge, nPyrTemplateWidth, nPyrTemplateHeight, nPyrTemplateWidth);
                            edgeThreshold.Process(ptrSearchEdge, ptrSearchEdge, nPyrTemplateWidth, nPyrTemplateHeight, nPyrTemplateWidth);

                            #region realtime image check
                            Bitmap img1 = new Bitmap(nPyrTemplateWidth, nPyrTemplateHeight, PixelFormat.Format8bppIndexed);
                            Bitmap img2 = new Bitmap(nPyrSearchWidth, nPyrSearchHeight, PixelFormat.Format8bppIndexed);

                            ColorPalette pal = img1.Palette;
                            int i1;
                            for (i1 = 0; i1 < 256; i1++)
                            {
                                pal.Entries[i1] = Color.FromArgb(i1, i1, i1);
                            }

                            img1.Palette = pal;
                            img2.Palette = pal;

                            // 이미지 Lock
                            BitmapData bd1 = img1.LockBits(new Rectangle(0, 0, img1.Width, img1.Height), ImageLockMode.ReadWrite, img1.PixelFormat);
                            BitmapData bd2 = img2.LockBits(new Rectangle(0, 0, img2.Width, img2.Height), ImageLockMode.ReadWrite, img2.PixelFormat);


                            byte* p1 = (byte*)bd1.Scan0.ToPointer();
                            byte* p2 = (byte*)bd2.Scan0.ToPointer();

                            int row, col;
                            for (row = 0; row < nPyrTemplateHeight; row++)
                            {
                                for (col = 0; col < nPyrTemplateWidth; col++)
                                {
                                    p1[bd1.Stride * row + col] = ptrSearchEdge[nPyrTemplateWidth * row + col];
                                }
                            }

                            for (row = 0; row < nPyrSearchHeight; row++)
                            {
                                for (col = 0; col < nPyrSearchWidth; col++)
                                {
                                    p2[bd2.Stride * row + col] = ptrSourceEdge[nPyrSearchWidth * row + col];
                                }
                            }

                            img1.UnlockBits(bd1);
                            img2.UnlockBits(bd2);
                            img1.Dispose();
                            img2.Dispose();
                            #endregion

                            // Searches only offsets inside roi. The result replaces
                            // match.MatchParam and sets the next level's window.
                            match.Process(ptrSourceEdge, nPyrSearchWidth, nPyrSearchHeight, nPyrSearchWidth, ptrSearchEdge, nPyrTemplateWidth, nPyrTemplateHeight, nPyrTemplateWidth,
                                          roi, lookupTables.LookupTableDistanceMap, lookupTables.LookupTableAtan2);

                            // After the coarsest level, every later level is searched in a window.
                            bIsFirst = false;
                        }
                    }

                    // 데이터 초기화
                    buffSourceEdge = new byte[nSearchStride * nSearchHeight];
                    // Full-resolution edge buffers use each image's own stride, unlike the packed
                    // level buffers.
                    buffSearchEdge = new byte[nStride * nHeight];

                    int nWidthSub = Math.Abs(nSearchWidth - nWidth);
                    int nHeightSub = Math.Abs(nSearchHeight - nHeight);

                    #region 전 단계 위치 5x5 파악
                    // Same 5x5 window as in the loop, doubled from the level-0 match and clipped
                    // to the full-resolution offset range.
                    int sx1 = (match.MatchParam.MatchX * 2) - 2;
                    int sy1 = (match.MatchParam.MatchY * 2) - 2;
                    int sx2 = sx1 + 5;
                    int sy2 = sy1 + 5;

                    if (sx1 < 0) sx1 = 0;
                    if (sy1 < 0) sy1 = 0;
                    if (sx2 > nWidthSub) sx2 = nWidthSub;
                    if (sy2 > nHeightSub) sy2 = nHeightSub;

                    roi = new Rectangle(sx1, sy1, Math.Abs(sx2 - sx1), Math.Abs(sy2 - sy1));
                    #endregion

                    fixed (byte* ptrSourceEdge = buffSourceEdge)
                    fixed (byte* ptrSearchEdge = buffSearchEdge)
                    {
                        // 원본 edge detection
                        edge.Process(ptrSearch, ptrSourceEdge, nSearchWidth, nSearchHeight, nSearchStride);
                        // Full-resolution edges come straight from the locked bitmaps, not from
                        // the pyramid buffers.
                        edgeThreshold.Process(ptrSourceEdge, ptrSourceEdge, nSearchWidth, nSearchHeight, nSearchStride);

                        // 템플릿 edge detection
                        edge.Process(pTemplate, ptrSearchEdge, nWidth, nHeight, nStride);
                        edgeThreshold.Process(ptrSearchEdge, ptrSearchEdge, nWidth, nHeight, nStride);

                        // This final match decides the reported position, similarity and angle.
                        match.Process(ptrSourceEdge, nSearchWidth, nSearchHeight, nSearchStride, ptrSearchEdge, nWidth, nHeight, nStride,
                                      roi, lookupTables.LookupTableDistanceMap, lookupTables.LookupTableAtan2);
                    }

                    buffSourceEdge = null;
                    buffSearchEdge = null;

                }
                // 피라미드가 존재하지 않는 경우 일반 NCC 수행
                else
                {
                    // Without a pyramid, every offset is searched once at full resolution; the
                    // size check above keeps this width and height from going negative.
                    roi = new Rectangle(0, 0, nSearchWidth - nWidth, nSearchHeight - nHeight);

                    buffSourceEdge = new byte[nSearchStride * nSearchHeight];    // edge 데이터를 담을 버퍼 원본영상
                    buffSearchEdge = new byte[nStride * nHeight];    // edge 데이터를 담을 버퍼 템플릿 영상

                    fixed (byte* ptrSourceEdge = buffSourceEdge)
                    fixed (byte* ptrSearchEdge = buffSearchEdge)
                    {
                        // 원본 edge detection
                        edge.Process(ptrSearch, ptrSourceEdge, nSearchWidth, nSearchHeight, nSearchStride);
                        edgeThreshold.Process(ptrSourceEdge, ptrSourceEdge, nSearchWidth, nSearchHeight, nSearchStride);

                        // 템플릿 edge detection
                        edge.Process(pTemplate, ptrSearchEdge, nWidth, nHeight, nStride);
                        edgeThreshold.Process(ptrSearchEdge, ptrSearchEdge, nWidth, nHeight, nStride);

                        match.Process(ptrSourceEdge, nSearchWidth, nSearchHeight, nSearchStride, ptrSearchEdge, nWidth, nHeight, nStride,
                                      roi, lookupTables.LookupTableDistanceMap, lookupTables.LookupTableAtan2);
                    }



                    buffSourceEdge = null;
                    buffSearchEdge = null;
                }
            }

            // Only the last match is reported. The angle goes to workParam alone, not to this
            // object's properties.
            workParam.MatchX = match.MatchParam.MatchX;
            workParam.MatchY = match.MatchParam.MatchY;
            workParam.Similarity = match.MatchParam.Similarity;
            workParam.MatchAngle = match.MatchParam.Angle;
                        
            _ptMatch.X = match.MatchParam.MatchX;
            _ptMatch.Y = match.MatchParam.MatchY;
            _similarity = match.MatchParam.Similarity;

            // Unlocking comes after all raw-pointer reads from both bitmaps.
            searchImage.UnlockBits(bmDataSearchImg);
            templateImage.UnlockBits(bmDataTemplateImg);


            return ERROR_MESSAGE.ERROR_NONE;
        }
    }
}
