/*
 * Finds where a template image lies within a search image and records the match point and
 * similarity, both on the instance and in the Work parameter object. One overload shrinks both
 * images by a common factor with bilinear resizing, matches once at that size and scales the
 * result back. The other builds image pyramids, matches at the coarsest level over the full range,
 * and then narrows the search window level by level down to the full-resolution images. Both
 * return an error code before locking any bitmap when either image is empty or the template is
 * larger than the search image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ImageLib.EnumType;
using ImageLib.Params;

namespace ImageLib.Algorithm
{
    public class Matching
    {
        /// <summary>
        /// Only the pyramid overload uses _eAlgorithm to choose the method; the resize overload
        /// takes it from workParam.MatchAlgorithm.
        /// </summary>
        private MATCH_ALGORITHM _eAlgorithm;

        private Point _ptMatch;
        private double _similarity;

        public Point Match
        {
            get { return _ptMatch; }
        }

        public double Similarity
        {
            get { return _similarity; }
        }

        public Matching(MATCH_ALGORITHM eAlgorithm)
        {
            _ptMatch = new Point();
            _similarity = 0D;
            _eAlgorithm = eAlgorithm;
        }

        /// <summary>
        /// Matches once at a reduced scale: both images are shrunk by the same factor, the whole
        /// shift range is searched, and the match is scaled back to full-resolution pixels.
        /// </summary>
        public unsafe ERROR_MESSAGE Process(Bitmap searchImage, Bitmap templateImage, Work workParam, LookUpTables lookupTables, bool bIsTest)
        {
            if (searchImage.Width < 1 || searchImage.Height < 1 || templateImage.Width < 1 || templateImage.Height < 1)
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;

            if (searchImage.Width < templateImage.Width || searchImage.Height < templateImage.Height)
                return ERROR_MESSAGE.ERROR_ROI_SIZE;

            BitmapData searchLock = searchImage.LockBits(new Rectangle(0, 0, searchImage.Width, searchImage.Height), ImageLockMode.ReadWrite, searchImage.PixelFormat);
            BitmapData templateLock = templateImage.LockBits(new Rectangle(0, 0, templateImage.Width, templateImage.Height), ImageLockMode.ReadWrite, templateImage.PixelFormat);
            {
                byte* pSearch = (byte*)searchLock.Scan0.ToPointer();
                byte* pTemplate = (byte*)templateLock.Scan0.ToPointer();

                double scaleFactor = 0.0; //원본 이미지 / 축소 이미지 비율


                // The factor is the template's shorter side divided by ALIGNMENT_TEMPLATE_SIZE, so
                // the shrunk template's shorter side comes out at that constant and its aspect
                // ratio is kept. The search image is divided by the same factor so that both
                // images stay at the same scale.
                if (templateLock.Width > templateLock.Height)
                    scaleFactor = (double)templateLock.Height / SystemParam.ALIGNMENT_TEMPLATE_SIZE;
                else
                    scaleFactor = (double)templateLock.Width / SystemParam.ALIGNMENT_TEMPLATE_SIZE;

                int shrinkTemplateWidth = (int)(templateLock.Width / scaleFactor);
                int shrinkTemplateHeight = (int)(templateLock.Height / scaleFactor);
                int shrinkSourceWidth = (int)(searchLock.Width / scaleFactor);
                int shrinkSourceHeight = (int)(searchLock.Height / scaleFactor);
                // The shrunk copies are packed, so their stride equals their width, as passed to
                // the matcher below.
                byte[] pFirstSource = new byte[shrinkTemplateWidth * shrinkTemplateHeight];
                byte[] pFirstSearch = new byte[shrinkSourceWidth * shrinkSourceHeight];

                ResizeBilinear resize = new ResizeBilinear(shrinkTemplateWidth, shrinkTemplateHeight);
                fixed (byte* pSourceGray = pFirstSource)
                {
                    resize.Process(pTemplate, pSourceGray, templateLock.Width, templateLock.Height, templateLock.Stride);
                }
                resize = new ResizeBilinear(shrinkSourceWidth, shrinkSourceHeight);
                fixed (byte* pSearchGray = pFirstSearch)
                {
                    resize.Process(pSearch, pSearchGray, searchLock.Width, searchLock.Height, searchLock.Stride);
                }
                TemplateMatch templateMatch = new TemplateMatch(workParam.MatchAlgorithm);
                // The search region holds every top-left offset at which the shrunk template fits
                // inside the shrunk search image.
                Rectangle roi = new Rectangle(0, 0, (int)Math.Abs(shrinkSourceWidth - shrinkTemplateWidth), (int)Math.Abs(shrinkSourceHeight - shrinkTemplateHeight));
                fixed (byte* pSearchGray = pFirstSearch)
                {
                    fixed (byte* pSourceGray = pFirstSource)
                    {
                        templateMatch.Process(pSearchGray, shrinkSourceWidth, shrinkSourceHeight, shrinkSourceWidth,
                                              pSourceGray, shrinkTemplateWidth, shrinkTemplateHeight, shrinkTemplateWidth,
                                              roi, lookupTables.LookupTableDistanceMap, lookupTables.LookupTableAtan2);
                        // Multiplying by the factor and truncating maps the shrunk match back to
                        // original pixels. One step at the shrunk scale spans about scaleFactor
                        // original pixels, which limits the precision to that.
                        workParam.MatchX = (int)(templateMatch.MatchParam.MatchX * scaleFactor);
                        workParam.MatchY = (int)(templateMatch.MatchParam.MatchY * scaleFactor);
                        workParam.Similarity = templateMatch.MatchParam.Similarity;

                        _ptMatch = new Point(workParam.MatchX, workParam.MatchY);
                        _similarity = workParam.Similarity;
                    }
                }
                // Both bitmaps are unlocked on this path; the early returns above happen before
                // any lock is taken.
                searchImage.UnlockBits(searchLock);
                templateImage.UnlockBits(templateLock);
            }
            return ERROR_MESSAGE.ERROR_NONE;
        }

        /// <summary>
        /// Matches coarse to fine: builds pyramids and searches the full range at the coarsest
        /// level. It then searches small windows around the doubled previous match at each finer
        /// level, and finally on the original images.
        /// </summary>
        public unsafe ERROR_MESSAGE Process(Bitmap searchImage, Bitmap templateImage, Work workParam, LookUpTables lookupTables)
        {
            if (searchImage.Width < 1 || searchImage.Height < 1 || templateImage.Width < 1 || templateImage.Height < 1)
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;

            if (searchImage.Width < templateImage.Width || searchImage.Height < templateImage.Height)
                return ERROR_MESSAGE.ERROR_ROI_SIZE;

            int cur_level, level;
            BitmapData searchLock = searchImage.LockBits(new Rectangle(0, 0, searchImage.Width, searchImage.Height), ImageLockMode.ReadWrite, searchImage.PixelFormat);
            BitmapData templateLock = templateImage.LockBits(new Rectangle(0, 0, templateImage.Width, templateImage.Height), ImageLockMode.ReadWrite, templateImage.PixelFormat);
            byte* pSearch = (byte*)searchLock.Scan0.ToPointer();
            byte* pTemplate = (byte*)templateLock.Scan0.ToPointer();

            int search_width = searchLock.Width;
            int search_height = searchLock.Height;
            int search_stride = searchLock.Stride;

            int template_width = templateLock.Width;
            int template_height = templateLock.Height;
            int template_stride = templateLock.Stride;

            // Each buffer holds all pyramid levels back to back. Since each level has under a
            // quarter of its parent's pixels, their total fits within the source's stride times
            // height.
            byte[] foreground = new byte[search_stride * search_height];
            byte[] background = new byte[template_stride * template_height];
            ImagePyramid searchPyramid = new ImagePyramid(), templatePyramid = new ImagePyramid();
            // The template pyramid stops by size, since the double argument 15D selects the
            // threshold overload. The search pyramid is then built with exactly as many levels
            // through the int overload, so level k of both images has been reduced the same number
            // of times.
            fixed (byte* pBackgroundPyramid = background)
                templatePyramid.Process(pTemplate, pBackgroundPyramid, template_width, template_height, template_stride, 15D);
            fixed (byte* pForegroundPyramid = foreground)
                searchPyramid.Process(pSearch, pForegroundPyramid, search_width, search_height, search_stride, templatePyramid.Level);

            TemplateMatch templateMatch = new TemplateMatch(_eAlgorithm);
            Rectangle roi = new Rectangle();
            bool bFirst = true;

            fixed (byte* pBackgroundPyramid = background)
            fixed (byte* pForegroundPyramid = foreground)
            {
                if (templatePyramid.Level > 0)
                {
                    // Runs from the coarsest level (Level - 1) down to level 0, which is half the
                    // original size.
                    for (cur_level = templatePyramid.Level - 1; cur_level >= 0; cur_level--)
                    {
                        int templatePyramidWidth = templatePyramid.Width[cur_level];
                        int templatePyramidHeight = templatePyramid.Height[cur_level];
                        int searchPyramidWidth = searchPyramid.Width[cur_level];
                        int searchPyramidHeight = searchPyramid.Height[cur_level];
                        // dx and dy are the largest top-left offsets at which the template still
                        // fits inside the search image at this level.
                        int dx = Math.Abs(searchPyramidWidth - templatePyramidWidth);
                        int dy = Math.Abs(searchPyramidHeight - templatePyramidHeight);

                        int backupX = 0, backupY = 0;
                        if (bFirst)//가장 상위 레벨(전체)
                            roi = new Rectangle(0, 0, dx, dy);
                        else
                        {
                            // Going one level finer doubles coordinates, so the window starts one
                            // pixel before twice the previous match and spans three pixels. For
                            // example, MatchX 5 gives x 9 and width 3, which is then clamped to
                            // the valid offsets.
                            int x = templateMatch.MatchParam.MatchX * 2 - 1;
                            int y = templateMatch.MatchParam.MatchY * 2 - 1;
                            int width = x + 3;
                            int height = y + 3;
                            if (x < 0) x = 0;
                            if (y < 0) y = 0;
                            if (width > dx) width = dx;
                            if (height > dy) height = dy;
                            roi = new Rectangle(x, y, Math.Abs(width - x), Math.Abs(height - y));
                        }
                        // Levels are stored consecutively, so a level starts after the pixel
                        // counts of all finer levels; for example, level 2 starts at
                        // Width[0]*Height[0] + Width[1]*Height[1].
                        for (level = 0; level < cur_level; level++)
                        {
                            backupX += templatePyramid.Width[level] * templatePyramid.Height[level];
                            backupY += searchPyramid.Width[level] * searchPyramid.Height[level];
                        }
                        byte* pSearchField = pForegroundPyramid + backupY;
                        byte* pTemplateField = pBackgroundPyramid + backupX;

                        // Pyramid levels are packed, so each level's width is passed as its
                        // stride.
                        templateMatch.Process(pSearchField, searchPyramidWidth, searchPyramidHeight, searchPyramidWidth,
                                              pTemplateField, templatePyramidWidth, templatePyramidHeight, templatePyramidWidth,
                                              roi, lookupTables.LookupTableDistanceMap, lookupTables.LookupTableAtan2);

                        bFirst = false;
                    }

                    // The final pass runs on the original images, which are twice level 0's size,
                    // using a five-pixel window. For example, MatchX 5 gives last_x 8 and width 5
                    // before clamping.
                    int last_dx = Math.Abs(search_width - template_width);
                    int last_dy = Math.Abs(search_height - template_height);

                    int last_x = templateMatch.MatchParam.MatchX * 2 - 2;
                    int last_y = templateMatch.MatchParam.MatchY * 2 - 2;
                    int last_width = last_x + 5;
                    int last_height = last_y + 5;
                    if (last_x < 0) last_x = 0;
                    if (last_y < 0) last_y = 0;
                    if (last_width > last_dx) last_width = last_dx;
                    if (last_height > last_dy) last_height = last_dy;
                    roi = new Rectangle(last_x, last_y, Math.Abs(last_width - last_x), Math.Abs(last_height - last_y));

                    templateMatch.Process(pSearch, search_width, search_height, search_stride,
                                          pTemplate, template_width, template_height, template_stride,
                                          roi, lookupTables.LookupTableDistanceMap, lookupTables.LookupTableAtan2);
                }
                else
                {
                    // When there are no pyramid levels, the full-resolution images are searched
                    // over every offset.
                    roi = new Rectangle(0, 0, search_width - template_width, search_height - template_height);
                    templateMatch.Process(pSearch, search_width, search_height, search_stride,
                                          pTemplate, template_width, template_height, template_stride,
                                          roi, lookupTables.LookupTableDistanceMap, lookupTables.LookupTableAtan2);
                }
            }
            // Whichever path ran, the matcher's last result is in original image pixels, and it is
            // copied to both the Work object and this instance.
            workParam.MatchX = templateMatch.MatchParam.MatchX;
            workParam.MatchY = templateMatch.MatchParam.MatchY;
            workParam.Similarity = templateMatch.MatchParam.Similarity;
            _ptMatch = new Point(templateMatch.MatchParam.MatchX, templateMatch.MatchParam.MatchY);
            _similarity = templateMatch.MatchParam.Similarity;

            searchImage.UnlockBits(searchLock);
            templateImage.UnlockBits(templateLock);
            return ERROR_MESSAGE.ERROR_NONE;
        }
    }
}
