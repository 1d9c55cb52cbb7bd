/*
 * Registry of annotation templates keyed by type name, used as a factory for Graph objects. Add
 * builds a DrawParameter from its arguments and stores it under the type. CreateInstance copies a
 * stored template onto a new Graph that has a fresh random Name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Scan.Core.Control
{
    public class DrawParameterCollection : Dictionary<string, DrawParameter>
    {
        /// <summary>
        /// Throws KeyNotFoundException for an unregistered name. Each call yields a new Name from
        /// GraphKey.Create; the SolidBrush reference is assigned, so the graph and the template
        /// share one brush object.
        /// </summary>
        public Graph CreateInstance(string name)
        {
            DrawParameter drawParameter = this[name];
            Graph graph = new Graph()
            {
                BorderWidth = drawParameter.Width,
                Color = drawParameter.Color,
                Brush = drawParameter.Brush,
                Fill = drawParameter.Fill,
                AutoResizeable = drawParameter.AutoResizeable,
                CanDoubleClick = drawParameter.CanDoubleClick,
                Type = drawParameter.Type,
                IsDrawOnImage = drawParameter.IsDrawOnImage,
                IsRead = drawParameter.IsRead,
                IsOnly = drawParameter.IsOnly,
                Visible = drawParameter.Visible,
                Name = GraphKey.Create(),
                Enable = drawParameter.Enable,
                Text=drawParameter.Text
            };
            return graph;
        }

        /// <summary>
        /// Visible is always set to true here; value becomes the template's Text.
        /// </summary>
        public void Add(string type, Color color, float width, SolidBrush brush, bool fill, bool autoResizeable, bool canDoubleClick, bool isDrawOnImage, bool isRead, bool enable, bool isOnly = false, string value = null)
        {
            DrawParameter drawParameter = new DrawParameter()
            {
                Type = type,
                Color = color,
                Brush = brush,
                Width = width,
                Fill = fill,
                AutoResizeable = autoResizeable,
                CanDoubleClick = canDoubleClick,
                IsDrawOnImage = isDrawOnImage,
                IsRead = isRead,
                Visible = true,
                Enable = enable,
                IsOnly = isOnly,
                Text=value
            };
            // Keyed by type, so registering the same type twice throws from Dictionary.Add.
            base.Add(drawParameter.Type, drawParameter);
        }
    }
}
