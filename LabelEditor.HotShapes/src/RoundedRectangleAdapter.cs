/*
 * Reads and writes a rounded rectangle's corner radius, which is stored in the entity's double
 * property store under a fixed key. The getter throws NotSupportedException when that key has
 * never been set. The constructor accepts only a non-null entity whose ShapeTypeId is the rounded
 * rectangle tool's.
 */
using System;
using System.Windows;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    internal class RoundedRectangleAdapter
    {
        private const string CornderRadiusKey = "RoundeRectangleCornderRadiusKey";

        private readonly PolyPolyLineEntity _entity;

        public double CornerRadius
        {
            get
            {
                if ( !_entity.ContainsDoublePropertyKey(CornderRadiusKey) )
                    throw new NotSupportedException();

                return _entity.GetDoubleProperty(CornderRadiusKey);
            }
            set
            {
                _entity.SetProperty(CornderRadiusKey, value);
            }
        }


        public RoundedRectangleAdapter(PolyPolyLineEntity entity)
        {
            if ( entity == null ) throw new ArgumentNullException("entity");

            if (entity.ShapeTypeId != RoundedRectangleTool.ToolGuid)
                throw new ArgumentException("Only RoundedRectangleShape underlying entities are allowed.");

            _entity = entity;
        }
    }
}
