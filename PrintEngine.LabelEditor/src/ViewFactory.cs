/*
 * Maps a view type to a new view instance bound to the given editor surface.
 */
using System;

namespace PrintEngine.LabelEditor
{
    public static class ViewFactory
    {
        public static IView GetView(EditorSurfaceViewType viewTypeId, EditorSurface surface)
        {
            IView view = null;
            try
            {
                switch (viewTypeId)
                {
                    case EditorSurfaceViewType.Multiple:
                        view = new MultipleView();
                        break;
                    case EditorSurfaceViewType.Single:
                        view = new SingleView();
                        break;
                    case EditorSurfaceViewType.SingleRow:
                        view = new SingleRowView();
                        break;
                    // Any other type leaves view null, so the assignment below throws and is
                    // rethrown as NotSupportedException with that exception inside.
                    default:
                        break;
                }
                view.EditorSurface = surface;
            }
            catch (Exception ex)
            {
                throw new NotSupportedException("Error processing assembly", ex);
            }
            return view;
        }
    }
}
