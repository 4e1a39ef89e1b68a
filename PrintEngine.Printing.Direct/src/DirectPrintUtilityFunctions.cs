/*
 * Static helpers that move entity corner points from label space to printer cut coordinates:
 * rotation about an anchor, then landscape and start-corner mapping against the scaled page size,
 * then rounding to integers. The rectangle renderer calls them in that order on one array. The
 * first two change that array in place for its first nCount entries.
 */
namespace PrintEngine.Printing.Direct
{
    using System;
    using System.Windows;
    using System.Windows.Markup.Localizer;
    using System.Windows.Media;
    using PrintEngine.Renderers;
    using System.Drawing.Imaging;
    using PrintEngine.UDF;

    public sealed class DirectPrintUtilityFunctions
    {
        private DirectPrintUtilityFunctions()
        {
        }

        public static void RotateEntityPoints(
            Point[] entityPoints, int nCount, double rotationAngle, Point rotationAnchor)
        {
            // RotateTransform takes degrees and turns clockwise on axes where y grows downward;
            // e.g. 90 degrees about (0, 0) sends (10, 0) to (0, 10).
            RotateTransform rotator = new RotateTransform(rotationAngle, rotationAnchor.X, rotationAnchor.Y);
            for (int i = 0; i < nCount; i++)
            {
                entityPoints[i] = rotator.Transform(entityPoints[i]);
            }
        }

        public static void AdjustEntityPoints(
            Point[] entityPoints, int nCount, DirectRenderData renderData)
        {
            // Options.Tag must hold a DirectInternalPrintData or null; any other type makes this
            // cast throw InvalidCastException.
            DirectInternalPrintData directInternalPrintData = (DirectInternalPrintData)renderData.Options.Tag;

            int i;

            double renderDataWidth;
            double renderDataHeight;

            renderDataWidth = renderData.fPageWidth * renderData.xUPI;
            renderDataHeight = renderData.fPageHeight * renderData.yUPI;

            // Landscape sends (x, y) to (page width − y, x), where page width is fPageWidth ×
            // xUPI; e.g. a width of 1200 turns (100, 50) into (1150, 100).
            if (renderData.bLandscape)
            {
                for (i = 0; i < nCount; i++)
                {
                    double temp = entityPoints[i].X;
                    entityPoints[i].X = renderDataWidth - entityPoints[i].Y;
                    entityPoints[i].Y = temp;
                }
            }

            double renderXAdjust = 0.0;
            double renderYAdjust = 0.0;
            // Start corners on the right mirror X against the scaled page width, and those at the
            // bottom mirror Y against the scaled height. Any other value leaves the points
            // unchanged. A scaled width or height of zero also skips its mirror.
            if (renderData.nPageProcessingStartLoc == (int)RenderDataPageProcessingStartLocation.RightTopCorner)
            {
                renderXAdjust = renderDataWidth;
            }
            else if (renderData.nPageProcessingStartLoc == (int)RenderDataPageProcessingStartLocation.RightBottomCorner)
            {
                renderXAdjust = renderDataWidth;
                renderYAdjust = renderDataHeight;
            }
            else if (renderData.nPageProcessingStartLoc == (int)RenderDataPageProcessingStartLocation.LeftBottomCorner)
            {
                renderYAdjust = renderDataHeight;
            }

            if (renderXAdjust != 0.0)
            {
                for (i = 0; i < nCount; i++)
                {
                    entityPoints[i].X = renderXAdjust - entityPoints[i].X;
                }
            }

            if (renderYAdjust != 0.0)
            {
                for (i = 0; i < nCount; i++)
                {
                    entityPoints[i].Y = renderYAdjust - entityPoints[i].Y;
                }
            }
        }

        public static void FinalizeCutPoints(Point[] inEntityPoints, int nCount, System.Drawing.Point[] outEntityPoints)
        {
            for (var i = 0; i < nCount; i++)
            {
                // Rounding goes half away from zero, so 2.5 becomes 3 and −2.5 becomes −3;
                // outEntityPoints needs at least nCount entries.
                outEntityPoints[i].X = (int)Math.Round(inEntityPoints[i].X, MidpointRounding.AwayFromZero);
                outEntityPoints[i].Y = (int)Math.Round(inEntityPoints[i].Y, MidpointRounding.AwayFromZero);
            }
        }
    }      
 }
