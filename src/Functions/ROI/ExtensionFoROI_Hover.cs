namespace ImageLib.Functions.ROI
{
    public static class ExtensionFoROI_Hover
    {
        /// <summary>
        /// 선인지 검사
        /// </summary>
        /// <param name="hover">
        /// ROI_Hover 
        /// </param>
        /// <returns>
        /// 선이면 true, 선이 아니면 false
        /// </returns>
        public static bool IsLine(this ROI_Hover hover)
        {
            return hover == ROI_Hover.Arrow_Line
                || hover == ROI_Hover.Circle_Line
                || hover == ROI_Hover.Poly_Line
                || hover == ROI_Hover.Rect_Line
                || hover == ROI_Hover.OutLine;
        }

        /// <summary>
        /// 정점인지 검사
        /// </summary>
        /// <param name="hover">
        /// ROI_Hover 
        /// </param>
        /// <returns>
        /// 정점이면 true, 정점이 아니면 false
        /// </returns>
        public static bool IsVertex(this ROI_Hover hover)
        {
            return hover == ROI_Hover.Rect_Vertex
                || hover == ROI_Hover.Rect_Vertex_Line
                || hover == ROI_Hover.Poly_Vertex
                || hover == ROI_Hover.Arrow_Start
                || hover == ROI_Hover.Arrow_End;
        }

    }
}
