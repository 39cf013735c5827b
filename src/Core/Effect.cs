/*
 * Describes decorations drawn around a graphic, such as handles or outlines, as a tree of shape
 * items that is loaded from and saved to XML. Effect.Parse reads an effect element with its
 * variables and an items list, and hands each child node to ParseItem, which tries each item
 * type's Parse in turn. Each item reads its own attributes before Item.FromXml moves the reader
 * through its children and its clip list. At paint time Effect.Paint wraps the device, the draw
 * command, the bounds and the variable table in one EffectPaintEventArgs, and each item evaluates
 * its number, colour and transform expressions against those bounds and variables. Items that set
 * a clip or a transform save the device's graphics state first and restore it afterwards, and
 * ToXml writes the same element and attribute layout that Parse reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using Fenrinix.Core.Evaluators;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core
{
    /// <summary>
    /// Selects how the effect is shown. Only Corner is written to XML, and Parse maps any other
    /// value or a missing attribute to Normal.
    /// </summary>
    public enum EffectViewStyle
    {
        Normal,
        Corner
    }

    /// <summary>
    /// ハンドル等の装飾の描画に使う図形です。
    /// </summary>
    public class Effect
    {
        public const string Default = "default";
        /// <summary>
        /// Paint draws these in list order, so later items paint over earlier ones.
        /// </summary>
        public readonly List<Item> Items;
        /// <summary>
        /// Named values passed to every evaluator at paint time. A key that appears more than once
        /// in the XML keeps its last value.
        /// </summary>
        public readonly Dictionary<string, string> Variables;
        public EffectViewStyle viewStyle;
        protected string id;
        protected string cid;
        protected string name;
        protected string kind;
        /// <summary>
        /// Each evaluator stays null when its attribute is missing. A null minimum sets no limit in
        /// CanPaint, and a null margin adds nothing in GetDrawingBounds.
        /// </summary>
        protected NumberEvaluator minWidth;
        protected NumberEvaluator minHeight;
        protected NumberEvaluator hMargin;
        protected NumberEvaluator vMargin;

        /// <summary>
        /// Expects the reader to be on the effect start element, and returns null for any other
        /// node without moving it. The attributes are read first, because they can only be read
        /// while the reader is on this element; the method then reads forward to the matching end
        /// element. Child elements other than description, variables and items are ignored.
        /// </summary>
        public static Effect Parse(XmlReader reader)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("effect"))
            {
                Effect effect = new Effect();
                effect.id = reader.GetAttribute("id");
                effect.cid = reader.GetAttribute("cid");
                effect.kind = reader.GetAttribute("kind");
                effect.minWidth = NumberEvaluator.Parse(reader.GetAttribute("minWidth"));
                effect.minHeight = NumberEvaluator.Parse(reader.GetAttribute("minHeight"));
                effect.hMargin = NumberEvaluator.Parse(reader.GetAttribute("hMargin"));
                effect.vMargin = NumberEvaluator.Parse(reader.GetAttribute("vMargin"));
                // Only the exact lowercase value corner selects Corner; the comparison is
                // case-sensitive.
                effect.viewStyle = string.Equals(reader.GetAttribute("viewStyle"), "corner")
                    ? EffectViewStyle.Corner : EffectViewStyle.Normal;
                // Reading stops at the first effect end element.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("effect")) break;
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    switch (reader.Name)
                    {
                        case "description":
                            // An empty element has no end element, so the inner loop would read
                            // past it into following siblings. The continue goes straight back to
                            // the outer loop instead.
                            if (reader.IsEmptyElement) continue;
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Text)
                                {
                                    // Each text node overwrites the name, so when there are
                                    // several text nodes the last one wins. Surrounding whitespace
                                    // is removed.
                                    effect.name = reader.Value.Trim();
                                }
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("description")) break;
                            }
                            break;
                        case "variables":
                            if (reader.IsEmptyElement) continue;
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("variable"))
                                {
                                    string key = reader.GetAttribute("key");
                                    string value = reader.GetAttribute("value");
                                    // Variable elements that lack either attribute are dropped.
                                    // The indexer makes a repeated key replace its earlier value.
                                    if (key != null && value != null)
                                    {
                                        effect.Variables[key] = value;
                                    }
                                }
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("variables")) break;
                            }
                            break;
                        case "items":
                            if (reader.IsEmptyElement) continue;
                            while (reader.Read())
                            {
                                // Every node inside items is offered to ParseItem, and nodes that
                                // are not a known item element give null. A parsed item leaves the
                                // reader on its own end element, or on the element itself when it
                                // is empty, so the check below still finds the closing items tag.
                                Item item = ParseItem(reader);
                                if (item != null)
                                {
                                    effect.Items.Add(item);
                                }
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("items")) break;
                            }
                            break;
                    }
                }
                return effect;
            }
            return null;
        }

        /// <summary>
        /// Each Parse checks the element name and returns null without reading when it does not
        /// match, so only the matching type consumes input. Clip lists and group children are
        /// parsed through this method as well.
        /// </summary>
        protected static Item ParseItem(XmlReader reader)
        {
            Item item;
            item = PathItem.Parse(reader);
            if (item != null) return item;
            item = RectItem.Parse(reader);
            if (item != null) return item;
            item = EllipseItem.Parse(reader);
            if (item != null) return item;
            item = ImageItem.Parse(reader);
            if (item != null) return item;
            item = GroupItem.Parse(reader);
            if (item != null) return item;
            return null;
        }

        /// <summary>
        /// Builds an effect that draws the graphic itself and then an outline around it. The
        /// ImageItem has no src, so its Paint only runs the draw command, and the RectItem has no
        /// geometry, so it covers the whole bounds. Both margins equal the stroke width: a width of
        /// 3 makes GetDrawingBounds turn a 100 by 50 area into 106 by 56.
        /// </summary>
        public static Effect CreateStrokeEffect(Color strokeColor, int strokeWidth)
        {
            Effect effect = new Effect();
            effect.hMargin = new NumberEvaluator(strokeWidth);
            effect.vMargin = new NumberEvaluator(strokeWidth);
            effect.Items.Add(new ImageItem());
            effect.Items.Add(RectItem.CreateStrokeRect(strokeColor, strokeWidth));
            return effect;
        }

        /// <summary>
        /// Leaves every evaluator null, so an effect built this way has no minimum size and no
        /// margins until those fields are set.
        /// </summary>
        public Effect()
        {
            Items = new List<Item>();
            Variables = new Dictionary<string, string>();
            viewStyle = EffectViewStyle.Normal;
            id = null;
            cid = null;
            kind = null;
            name = null;
            minWidth = null;
            minHeight = null;
            hMargin = null;
            vMargin = null;
        }

        /// <summary>
        /// Copies the template into new Items and Variables collections. The Item objects
        /// themselves are shared with the template, not cloned.
        /// </summary>
        public Effect(Effect template) : this()
        {
            id = template.id;
            cid = template.cid;
            kind = template.kind;
            name = template.name;
            minWidth = template.minWidth;
            minHeight = template.minHeight;
            hMargin = template.hMargin;
            vMargin = template.vMargin;
            viewStyle = template.viewStyle;
            foreach (Item item in template.Items)
            {
                Items.Add(item);
            }
            foreach (KeyValuePair<string, string> variable in template.Variables)
            {
                Variables.Add(variable.Key, variable.Value);
            }
        }

        /// <summary>
        /// 空の飾りであるかどうかを取得します。
        /// </summary>
        public bool IsEmpty
        {
            // Variables, margins and minimum sizes are not checked. An effect with no name and no
            // items counts as empty.
            get
            {
                if (name != null) return false;
                if (Items.Count != 0) return false;
                return true;
            }
        }

        /// <summary>
        /// このエフェクトのIDを取得します。
        /// </summary>
        public string ID
        {
            get { return id; }
        }

        public string CID
        {
            get { return cid; }
        }

        public string Kind
        {
            get { return kind; }
        }

        /// <summary>
        /// このエフェクトの名前を取得します。
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// このエフェクトの表示形式を取得します。
        /// </summary>
        public EffectViewStyle ViewStyle
        {
            get { return viewStyle; }
        }

        /// <summary>
        /// 指定した領域に描画できるかどうかを判定します。
        /// </summary>
        /// <param name="bounds">描画する領域</param>
        /// <returns>描画できる場合には true</returns>
        public bool CanPaint(RectangleF bounds)
        {
            // Each minimum is evaluated with the matching dimension of the bounds and the
            // variables, and failing either one gives false. With no minimums, any bounds can be
            // painted, even empty ones.
            if (minWidth != null || minHeight != null)
            {
                if (minWidth != null && bounds.Width < minWidth.Evaluate(bounds.Width, Variables))
                {
                    return false;
                }
                if (minHeight != null && bounds.Height < minHeight.Evaluate(bounds.Height, Variables))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 指定した矩形にこの図形を描画します。
        /// </summary>
        /// <param name="device">描画に使用するデバイス</param>
        /// <param name="command">図形の描画をデバイスにさせるコマンド</param>
        /// <param name="bounds">描画する矩形。未変形状態の座標。</param>
        public void Paint(Device device, Device.DrawCommand command, RectangleF bounds)
        {
            // All items receive this one argument object, so they see the same bounds and variable
            // table.
            EffectPaintEventArgs e = new EffectPaintEventArgs(device, command, bounds, Variables);
            foreach (Item item in Items)
            {
                item.Paint(e);
            }
        }

        public bool HitTest(Graphic graphic, PointF point)
        {
            return false;
        }

        public RectangleF GetDrawingBounds(RectangleF bounds)
        {
            // Inflate adds each margin on both sides, so each dimension grows by twice its margin.
            // For bounds (0,0,100,50) with hMargin evaluating to 4 and no vMargin, the result is
            // (-4,0,108,50). The bounds parameter is a copy, so the caller's rectangle is
            // unchanged.
            if (hMargin != null || vMargin != null)
            {
                float width = (hMargin != null) ? hMargin.Evaluate(bounds.Width, Variables) : 0f;
                float height = (vMargin != null) ? vMargin.Evaluate(bounds.Height, Variables) : 0f;
                bounds.Inflate(width, height);
            }
            return bounds;
        }

        /// <summary>
        /// このインスタンスのハッシュ コードを返します。
        /// </summary>
        /// <returns>ハッシュ コード。</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// このインスタンスの内容と指定したオブジェクトの内容を比較し、それらが等しいかどうかを判断します。
        /// </summary>
        /// <param name="obj">このインスタンスと比較するオブジェクト。</param>
        /// <returns>
        /// 指定したオブジェクトがこのインスタンスと等しい場合 true。それ以外の場合は false。
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as Effect);
        }

        public bool Equals(Effect obj)
        {
            if (!ReferenceEquals(this, obj))
            {
                if (obj == null) return false;
                if (!string.Equals(name, obj.name)) return false;
                if (!string.Equals(id, obj.id)) return false;
                if (!string.Equals(cid, obj.cid)) return false;
                if (!string.Equals(kind, obj.kind)) return false;
                if (viewStyle != obj.viewStyle) return false;
                if (Variables.Equals(obj.Variables) == false) return false;
                if (Items.Equals(obj.Items) == false) return false;
                if (!(Object.Equals(hMargin, obj.hMargin))) return false;
                if (!(Object.Equals(vMargin, obj.vMargin))) return false;
                if (!(Object.Equals(minWidth, obj.minWidth))) return false;
                if (!(Object.Equals(minHeight, obj.minHeight))) return false;
            }
            return true;
        }

        /// <summary>
        /// この図形の情報をXMLにして出力します。
        /// </summary>
        /// <param name="writer">書き込むストリームの XmlWriter オブジェクト。</param>
        public void ToXml(XmlWriter writer)
        {
            // Writes every attribute before any child element, as XmlWriter requires. The children
            // come in the order description, variables, items, which Parse reads back. An empty id
            // is still written, while an empty cid or name is left out.
            writer.WriteStartElement("effect");
            if (id != null)
            {
                writer.WriteAttributeString("id", id);
            }
            if (viewStyle != EffectViewStyle.Normal)
            {
                // Normal is the only other value, so the attribute text is fixed.
                writer.WriteAttributeString("viewStyle", "corner");
            }
            if (!string.IsNullOrEmpty(cid))
            {
                writer.WriteAttributeString("cid", cid);
            }
            if (kind != null)
            {
                writer.WriteAttributeString("kind", kind);
            }
            if (minWidth != null)
            {
                writer.WriteAttributeString("minWidth", minWidth.ToString());
            }
            if (minHeight != null)
            {
                writer.WriteAttributeString("minHeight", minHeight.ToString());
            }
            if (hMargin != null)
            {
                writer.WriteAttributeString("hMargin", hMargin.ToString());
            }
            if (vMargin != null)
            {
                writer.WriteAttributeString("vMargin", vMargin.ToString());
            }
            if (!string.IsNullOrEmpty(name))
            {
                writer.WriteStartElement("description");
                writer.WriteString(name);
                writer.WriteEndElement();
            }
            if (Variables.Count > 0)
            {
                writer.WriteStartElement("variables");
                foreach (KeyValuePair<string, string> variable in Variables)
                {
                    writer.WriteStartElement("variable");
                    writer.WriteAttributeString("key", variable.Key);
                    writer.WriteAttributeString("value", variable.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            if (Items.Count > 0)
            {
                writer.WriteStartElement("items");
                foreach (Item item in Items)
                {
                    item.ToXml(writer);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Base of every drawable part of an effect. The optional transform is applied around the
        /// item's drawing. When clip items are present, they form a path that limits this item's
        /// drawing.
        /// </summary>
        public abstract class Item
        {
            protected TransformEvaluator transform;
            protected List<Item> clip;

            /// <summary>
            /// Clip adds the item's outline to a clip path under the accumulated transform it is
            /// given; Paint draws the item.
            /// </summary>
            public abstract void Clip(EffectPaintEventArgs e, GraphicsPath path, Transform transform);
            public abstract void Paint(EffectPaintEventArgs e);

            public Item()
            {
                transform = null;
                clip = null;
            }

            /// <summary>
            /// Subclasses write their own attributes first and call this last, because the clip
            /// child element must come after all attributes.
            /// </summary>
            public virtual void ToXml(XmlWriter writer)
            {
                if (transform != null)
                {
                    writer.WriteAttributeString("transform", transform.ToString());
                }
                if (clip != null)
                {
                    writer.WriteStartElement("clip");
                    foreach (Item item in clip)
                    {
                        item.ToXml(writer);
                    }
                    writer.WriteEndElement();
                }
            }

            /// <summary>
            /// Hook called for each node inside the item that is neither the item's end element nor
            /// a clip element. The base version does nothing.
            /// </summary>
            protected virtual void FromXmlNode(XmlReader reader)
            {
            }

            /// <summary>
            /// Must run while the reader is still on the item's start element, because it reads the
            /// transform attribute and then moves the reader. For a non-empty element it reads up
            /// to the end element with the captured name. A nested item with the same name is
            /// consumed by its own parser first, so the loop stops at the right end tag.
            /// </summary>
            protected virtual void FromXml(XmlReader reader)
            {
                transform = TransformEvaluator.Parse(reader.GetAttribute("transform"));
                if (!reader.IsEmptyElement)
                {
                    // Captured before reading, because Name changes as the reader moves.
                    string name = reader.Name;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals(name)) break;
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("clip"))
                        {
                            if (!reader.IsEmptyElement)
                            {
                                // Each clip element creates a new list, so a second clip element
                                // replaces the first. An empty clip element leaves clip null.
                                clip = new List<Item>();
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("clip")) break;
                                    Item item = ParseItem(reader);
                                    if (item != null)
                                    {
                                        clip.Add(item);
                                    }
                                }
                            }
                        }
                        else
                        {
                            FromXmlNode(reader);
                        }
                    }
                }
            }

            protected Transform EvaluateTransform(EffectPaintEventArgs e)
            {
                // Without a transform attribute the item draws untransformed. Otherwise the
                // expression is evaluated against the current bounds and variables.
                if (transform == null) return Transform.Identity;
                return transform.Evaluate(e.Bounds, e.Variables);
            }

            /// <summary>
            /// Every clip item adds its outline to one path, starting from the identity transform,
            /// and the device then clips to that path. Callers save the graphics state before
            /// calling this, so the clip ends when they restore it.
            /// </summary>
            protected void EvaluateClip(EffectPaintEventArgs e)
            {
                if (clip != null)
                {
                    using (GraphicsPath path = new GraphicsPath())
                    {
                        Transform t = Transform.Identity;
                        foreach (Item item in clip)
                        {
                            item.Clip(e, path, t);
                        }
                        e.Device.ClipPath(path);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the fill and stroke settings used by paths, rectangles and ellipses. A colour that
        /// is absent, or that evaluates to Color.Empty, is not drawn.
        /// </summary>
        public abstract class ShapeItem : Item
        {
            protected enum StrokeStyle
            {
                Solid,
                ZigZak
            }

            protected ColorEvaluator fillColor;
            protected NumberEvaluator strokeBlur;
            protected ColorEvaluator strokeColor;
            protected NumberEvaluator strokeWidth;
            /// <summary>
            /// Starts as Solid and is written to XML together with the stroke colour.
            /// </summary>
            protected StrokeStyle strokeStyle;

            public ShapeItem()
            {
                strokeStyle = StrokeStyle.Solid;
            }

            public override void ToXml(XmlWriter writer)
            {
                // Stroke attributes are written only when there is a stroke colour, so a width or
                // blur without a colour is not saved.
                if (strokeColor != null)
                {
                    if (strokeBlur != null) writer.WriteAttributeString("strokeBlur", strokeBlur.ToString());
                    if (strokeWidth != null) writer.WriteAttributeString("strokeWidth", strokeWidth.ToString());
                    writer.WriteAttributeString("strokeColor", strokeColor.ToString());
                    writer.WriteAttributeString("strokeStyle", strokeStyle.ToString());
                }
                if (fillColor != null)
                {
                    writer.WriteAttributeString("fillColor", fillColor.ToString());
                }
                base.ToXml(writer);
            }

            /// <summary>
            /// Reads its attributes before calling the base, because the base moves the reader off
            /// the start element.
            /// </summary>
            protected override void FromXml(XmlReader reader)
            {
                fillColor = ColorEvaluator.Parse(reader.GetAttribute("fillColor"));
                strokeBlur = NumberEvaluator.Parse(reader.GetAttribute("strokeBlur"));
                strokeColor = ColorEvaluator.Parse(reader.GetAttribute("strokeColor"));
                strokeWidth = NumberEvaluator.Parse(reader.GetAttribute("strokeWidth"));
                base.FromXml(reader);
            }

            protected Color EvaluateFillColor(EffectPaintEventArgs e)
            {
                return fillColor != null
                    ? fillColor.Evaluate(Color.Empty, e.Variables) : Color.Empty;
            }

            /// <summary>
            /// The blur and width expressions are both evaluated with the diagonal of the bounds as
            /// their argument; for 30 by 40 bounds that is 50. When absent, the blur is 0.
            /// </summary>
            protected float EvaluateStrokeBlur(EffectPaintEventArgs e)
            {
                return strokeBlur != null
                    ? strokeBlur.Evaluate((float)Math.Sqrt(e.Bounds.Width * e.Bounds.Width + e.Bounds.Height * e.Bounds.Height), e.Variables) : 0f;
            }

            protected Color EvaluateStrokeColor(EffectPaintEventArgs e)
            {
                return strokeColor != null
                    ? strokeColor.Evaluate(Color.Empty, e.Variables) : Color.Empty;
            }

            /// <summary>
            /// When absent, the stroke width defaults to 1.
            /// </summary>
            protected float EvaluateStrokeWidth(EffectPaintEventArgs e)
            {
                return strokeWidth != null
                    ? strokeWidth.Evaluate((float)Math.Sqrt(e.Bounds.Width * e.Bounds.Width + e.Bounds.Height * e.Bounds.Height), e.Variables) : 1f;
            }
        }

        /// <summary>
        /// Adds an optional rectangle, given relative to the paint bounds, for items that are drawn
        /// into a box.
        /// </summary>
        public abstract class RectBItem : ShapeItem
        {
            protected NumberEvaluator x;
            protected NumberEvaluator y;
            protected NumberEvaluator width;
            protected NumberEvaluator height;

            public RectBItem()
            {
                x = y = width = height = null;
            }

            public override void ToXml(XmlWriter writer)
            {
                if (x != null)
                {
                    writer.WriteAttributeString("x", x.ToString());
                }
                if (y != null)
                {
                    writer.WriteAttributeString("y", y.ToString());
                }
                if (width != null)
                {
                    writer.WriteAttributeString("width", width.ToString());
                }
                if (height != null)
                {
                    writer.WriteAttributeString("height", height.ToString());
                }
                base.ToXml(writer);
            }

            protected override void FromXml(XmlReader reader)
            {
                x = NumberEvaluator.Parse(reader.GetAttribute("x"));
                y = NumberEvaluator.Parse(reader.GetAttribute("y"));
                width = NumberEvaluator.Parse(reader.GetAttribute("width"));
                height = NumberEvaluator.Parse(reader.GetAttribute("height"));
                base.FromXml(reader);
            }

            /// <summary>
            /// x and width are evaluated with the bounds width, and y and height with the bounds
            /// height. x and y default to 0, and width and height default to the full bounds. The
            /// offsets are added to the bounds origin: for bounds (10,20,100,50) with x evaluating
            /// to 5 and no other attributes, the result is (15,20,100,50).
            /// </summary>
            protected RectangleF EvaluateRect(EffectPaintEventArgs e)
            {
                float nx = ((x != null) ? x.Evaluate(e.Bounds.Width, e.Variables) : 0f);
                float ny = ((y != null) ? y.Evaluate(e.Bounds.Height, e.Variables) : 0f);
                float nw = ((width != null) ? width.Evaluate(e.Bounds.Width, e.Variables) : e.Bounds.Width);
                float nh = ((height != null) ? height.Evaluate(e.Bounds.Height, e.Variables) : e.Bounds.Height);
                return new RectangleF(nx + e.Bounds.X, ny + e.Bounds.Y, nw, nh);
            }
        }

        /// <summary>
        /// Draws either the host graphic, through the draw command, or a named effect image, once
        /// or at each of several knob positions.
        /// </summary>
        public class ImageItem : Item
        {
            protected NumberEvaluator x;
            protected NumberEvaluator y;
            /// <summary>
            /// Knob positions at which copies of the image are drawn; null draws a single image.
            /// </summary>
            protected KnobStyle[] xy;
            protected NumberEvaluator width;
            protected NumberEvaluator height;
            protected string src;
            /// <summary>
            /// New draws each knob copy under the page matrix instead of the current matrix.
            /// </summary>
            protected TransformHost transformHost;
            public enum TransformHost
            {
                Inherit, New
            }

            /// <summary>
            /// All attributes are read before FromXml, because FromXml moves the reader.
            /// </summary>
            public static ImageItem Parse(XmlReader reader)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("image"))
                {
                    ImageItem item = new ImageItem();

                    string xy = reader.GetAttribute("xy");
                    item.x = NumberEvaluator.Parse(reader.GetAttribute("x"));
                    item.y = NumberEvaluator.Parse(reader.GetAttribute("y"));
                    item.width = NumberEvaluator.Parse(reader.GetAttribute("width"));
                    item.height = NumberEvaluator.Parse(reader.GetAttribute("height"));
                    item.src = reader.GetAttribute("src");
                    // The comparison ignores case. Any other value, or no attribute, keeps
                    // Inherit.
                    if (string.Equals(reader.GetAttribute("transformHost"), "new", StringComparison.OrdinalIgnoreCase))
                    {
                        item.transformHost = TransformHost.New;
                    }
                    if (xy != null)
                    {
                        List<KnobStyle> ss = new List<KnobStyle>();
                        // Names that are not KnobStyle members make Enum.Parse throw and are
                        // skipped. If none are valid, xy stays null and a single image is drawn.
                        string[] strs = xy.Split(new char[] { ',' });
                        foreach (string s in strs)
                        {
                            try
                            {
                                ss.Add((KnobStyle)Enum.Parse(typeof(KnobStyle), s));
                            }
                            catch (Exception) { }
                        }
                        if (ss.Count > 0)
                        {
                            item.xy = ss.ToArray();
                        }
                    }
                    item.FromXml(reader);
                    return item;
                }
                return null;
            }

            public ImageItem()
            {
                x = null;
                y = null;
                xy = null;
                width = null;
                height = null;
                src = null;
                transformHost = TransformHost.Inherit;
            }

            /// <summary>
            /// Images add nothing to a clip path.
            /// </summary>
            public override void Clip(EffectPaintEventArgs e, GraphicsPath path, Transform transform)
            {
            }

            /// <summary>
            /// Saves the graphics state once, before the clip, so the clip and the transform are
            /// undone together at the end. st stays null when neither is needed, and then nothing
            /// is restored.
            /// </summary>
            public override void Paint(EffectPaintEventArgs e)
            {
                object st = null;

                if (clip != null)
                {
                    st = e.Device.SaveGState();
                    EvaluateClip(e);
                }

                // With no src, the item paints the host graphic itself by running the draw command
                // on the device, under the item's transform.
                if (string.IsNullOrEmpty(src))
                {
                    Transform t = EvaluateTransform(e);
                    if (!t.IsIdentity)
                    {
                        if (st == null) st = e.Device.SaveGState();
                        e.Device.Concat(t);
                    }
                    e.Command.Invoke(e.Device);
                }
                else
                {
                    RectangleF r = EvaluateRect(e);
                    // A rectangle with no area draws nothing.
                    if (r.Width > 0f && r.Height > 0)
                    {
                        if (xy != null)
                        {
                            // Knob.Find receives the bounds shrunk by half the image size on each
                            // side. Each copy is then placed with its centre on a knob and shifted
                            // by the x and y offsets. For a 10 by 10 image, half is (5,5), so a
                            // knob at (50,20) with offsets (2,0) gives a copy at (47,15).
                            PointF half = new PointF(r.Width * 0.5f, r.Height * 0.5f);
                            Knob[] knobs = Knob.Find(RectangleF.Inflate(e.Bounds, -half.X, -half.Y), Transform.Identity, xy);
                            bool keepSizeGapFree = transformHost == TransformHost.New;
                            // Keeps only the x and y offsets, relative to the bounds origin.
                            r.Location = Geometry.Sub(r.Location, e.Bounds.Location);
                            foreach (Knob knob in knobs)
                            {
                                PointF nl = Geometry.Add(Geometry.Sub(knob.Location, half), r.Location);
                                RectangleF nr = new RectangleF(nl, r.Size);
                                object st2 = null;
                                if (keepSizeGapFree)
                                {
                                    // Maps the copy's points through the current matrix and back
                                    // through the inverse of the page matrix. It then places a
                                    // rectangle of the unchanged size centred on Geometry.Mid of
                                    // those points. Because the page matrix becomes the current
                                    // one below, the copy is drawn at its own size at the
                                    // transformed position.
                                    Transform invtrans = e.Device.PageCtm.Inverse;
                                    nr.Location = Geometry.Sub(Geometry.Mid(invtrans.Apply(e.Device.Ctm.Apply(Geometry.ToPoints(nr)))), Geometry.Mul(new PointF(nr.Size.Width, nr.Size.Height), 0.5f));
                                }
                                // The state is saved only when there is a non-identity transform
                                // or when the page matrix has to be set.
                                if (transform != null || keepSizeGapFree)
                                {
                                    Transform trans = Transform.Identity;
                                    if (transform != null)
                                    {
                                        // The transform is evaluated against this copy's
                                        // rectangle, so its expressions refer to each copy rather
                                        // than to the whole bounds.
                                        EffectPaintEventArgs ne = new EffectPaintEventArgs(e.Device, e.Command, nr, e.Variables);
                                        trans = EvaluateTransform(ne);
                                    }
                                    if (!trans.IsIdentity || keepSizeGapFree)
                                    {
                                        // Each copy gets its own saved state, restored right after
                                        // drawing, so the transform of one copy does not carry
                                        // over to the next.
                                        st2 = e.Device.SaveGState();

                                        // Replaces the current matrix with the page matrix before
                                        // the item's own transform is concatenated.
                                        if (keepSizeGapFree) e.Device.Ctm = e.Device.PageCtm;
                                        e.Device.Concat(trans);
                                    }
                                }
                                e.Device.DrawEffect(src, nr);
                                if (st2 != null) e.Device.RestoreGState(st2);
                            }
                        }
                        else
                        {
                            // For a single image the transform is applied once. The state saved
                            // for the clip is reused when there is one.
                            Transform t = EvaluateTransform(e);
                            if (!t.IsIdentity)
                            {
                                if (st == null) st = e.Device.SaveGState();
                                e.Device.Concat(t);
                            }
                            e.Device.DrawEffect(src, r);
                        }
                    }
                }

                if (st != null) e.Device.RestoreGState(st);
            }

            /// <summary>
            /// xy is joined with commas, the form that Parse splits.
            /// </summary>
            public override void ToXml(XmlWriter writer)
            {
                writer.WriteStartElement("image");
                if (x != null)
                {
                    writer.WriteAttributeString("x", x.ToString());
                }
                if (y != null)
                {
                    writer.WriteAttributeString("y", y.ToString());
                }
                if (width != null)
                {
                    writer.WriteAttributeString("width", width.ToString());
                }
                if (height != null)
                {
                    writer.WriteAttributeString("height", height.ToString());
                }
                if (src != null)
                {
                    writer.WriteAttributeString("src", src);
                }
                if (transformHost == TransformHost.New)
                {
                    writer.WriteAttributeString("transformHost", "new");
                }
                if (xy != null)
                {
                    string str = "";
                    foreach (KnobStyle ks in xy)
                    {
                        if (str.Length > 0) str += ",";
                        str += ks.ToString();
                    }
                    writer.WriteAttributeString("xy", str);
                }
                base.ToXml(writer);
                writer.WriteEndElement();
            }

            /// <summary>
            /// Same rule as RectBItem.EvaluateRect, because ImageItem derives from Item directly.
            /// </summary>
            protected RectangleF EvaluateRect(EffectPaintEventArgs e)
            {
                float nx = ((x != null) ? x.Evaluate(e.Bounds.Width, e.Variables) : 0f);
                float ny = ((y != null) ? y.Evaluate(e.Bounds.Height, e.Variables) : 0f);
                float nw = ((width != null) ? width.Evaluate(e.Bounds.Width, e.Variables) : e.Bounds.Width);
                float nh = ((height != null) ? height.Evaluate(e.Bounds.Height, e.Variables) : e.Bounds.Height);
                return new RectangleF(nx + e.Bounds.X, ny + e.Bounds.Y, nw, nh);
            }
        }

        /// <summary>
        /// Holds child items that share one transform and one clip.
        /// </summary>
        public class GroupItem : Item
        {
            public readonly List<Item> Items;

            public static GroupItem Parse(XmlReader reader)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("group"))
                {
                    GroupItem item = new GroupItem();
                    item.FromXml(reader);
                    return item;
                }
                return null;
            }

            public GroupItem()
            {
                Items = new List<Item>();
            }

            /// <summary>
            /// Appends the group's transform to the one passed in and hands it to every child, so
            /// nested groups build up their transforms.
            /// </summary>
            public override void Clip(EffectPaintEventArgs e, GraphicsPath path, Transform transform)
            {
                transform.Append(EvaluateTransform(e));
                foreach (Item item in Items)
                {
                    item.Clip(e, path, transform);
                }
            }

            /// <summary>
            /// Children paint with the same bounds and variables, inside the group's clip and
            /// transform. The state saved here is restored after the last child.
            /// </summary>
            public override void Paint(EffectPaintEventArgs e)
            {
                Transform t = EvaluateTransform(e);

                object st = null;
                if (clip != null || !t.IsIdentity)
                {
                    st = e.Device.SaveGState();
                    if (clip != null) EvaluateClip(e);
                    e.Device.Concat(t);
                }

                foreach (Item item in Items)
                {
                    item.Paint(e);
                }

                if (st != null) e.Device.RestoreGState(st);
            }

            /// <summary>
            /// base.ToXml runs before the children, so the transform attribute is written while
            /// attributes are still allowed.
            /// </summary>
            public override void ToXml(XmlWriter writer)
            {
                writer.WriteStartElement("group");
                base.ToXml(writer);
                foreach (Item item in Items)
                {
                    item.ToXml(writer);
                }
                writer.WriteEndElement();
            }

            /// <summary>
            /// Each node inside the group is offered to ParseItem; nodes that are not items give
            /// null and are ignored.
            /// </summary>
            protected override void FromXmlNode(XmlReader reader)
            {
                Item item = ParseItem(reader);
                if (item != null)
                {
                    Items.Add(item);
                }
            }
        }

        /// <summary>
        /// A polygon whose points are expressions relative to the paint bounds.
        /// </summary>
        public class PathItem : ShapeItem
        {
            protected List<NumberEvaluatorPair> points;

            public static PathItem Parse(XmlReader reader)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("path"))
                {
                    PathItem item = new PathItem();
                    item.FromXml(reader);
                    return item;
                }
                return null;
            }

            public PathItem()
            {
                points = new List<NumberEvaluatorPair>();
            }

            /// <summary>
            /// Adds the closed polygon under the accumulated transform. Fewer than two points add
            /// nothing.
            /// </summary>
            public override void Clip(EffectPaintEventArgs e, GraphicsPath path, Transform transform)
            {
                if (points.Count > 1)
                {
                    PointF[] ps = EvaluatePoints(e);
                    transform.Append(EvaluateTransform(e));
                    using (GraphicsPath gp = new GraphicsPath())
                    {
                        gp.AddPolygon(ps);
                        gp.Transform(transform.ToMatrix());
                        path.AddPath(gp, false);
                    }
                }
            }

            /// <summary>
            /// Fewer than two points draw nothing. The fill is drawn before the stroke, so the
            /// outline lies on top.
            /// </summary>
            public override void Paint(EffectPaintEventArgs e)
            {
                if (points.Count > 1)
                {
                    Transform t = EvaluateTransform(e);
                    PointF[] ps = EvaluatePoints(e);

                    object st = null;
                    if (clip != null || !t.IsIdentity)
                    {
                        st = e.Device.SaveGState();
                        if (clip != null) EvaluateClip(e);
                        e.Device.Concat(t);
                    }

                    using (GraphicsPath gp = new GraphicsPath())
                    {
                        gp.AddPolygon(ps);
                        if (fillColor != null)
                        {
                            Color fc = EvaluateFillColor(e);
                            if (!fc.IsEmpty)
                            {
                                using (Brush s = new SolidBrush(fc))
                                {
                                    e.Device.FillPath(s, gp);
                                }
                            }
                        }
                        if (strokeColor != null)
                        {
                            Color sc = EvaluateStrokeColor(e);
                            float stw = EvaluateStrokeWidth(e);
                            // Stroking needs a non-empty colour and a width of at least 0, so a
                            // width of 0 still creates a pen.
                            if (!sc.IsEmpty && stw >= 0)
                            {
                                using (Pen p = new Pen(sc, stw))
                                {
                                    e.Device.DrawPath(p, gp, EvaluateStrokeBlur(e));
                                }
                            }
                        }
                    }

                    if (st != null) e.Device.RestoreGState(st);
                }
            }

            public override void ToXml(XmlWriter writer)
            {
                writer.WriteStartElement("path");
                base.ToXml(writer);
                foreach (NumberEvaluatorPair p in points)
                {
                    writer.WriteStartElement("point");
                    if (p.A != null)
                    {
                        writer.WriteAttributeString("x", p.A.ToString());
                    }
                    if (p.B != null)
                    {
                        writer.WriteAttributeString("y", p.B.ToString());
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            /// <summary>
            /// Only point elements add points, in document order. A missing x or y stays null and
            /// counts as 0.
            /// </summary>
            protected override void FromXmlNode(XmlReader reader)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "point":
                            points.Add(new NumberEvaluatorPair(
                                NumberEvaluator.Parse(reader.GetAttribute("x")),
                                NumberEvaluator.Parse(reader.GetAttribute("y"))));
                            break;
                    }
                }
            }

            /// <summary>
            /// x is evaluated with the bounds width and y with the bounds height, and both are then
            /// offset by the bounds origin. For bounds (10,10,100,100) with x evaluating to 50 and
            /// no y, the point is (60,10).
            /// </summary>
            protected PointF[] EvaluatePoints(EffectPaintEventArgs e)
            {
                PointF[] ps = new PointF[points.Count];
                for (int i = 0; i < points.Count; i++)
                {
                    NumberEvaluatorPair p = points[i];
                    float x = (p.A != null) ? p.A.Evaluate(e.Bounds.Width, e.Variables) : 0;
                    float y = (p.B != null) ? p.B.Evaluate(e.Bounds.Height, e.Variables) : 0;
                    ps[i] = new PointF(x + e.Bounds.X, y + e.Bounds.Y);
                }
                return ps;
            }
        }

        /// <summary>
        /// A rectangle with optional corner radii.
        /// </summary>
        public class RectItem : RectBItem
        {
            protected NumberEvaluator rx;
            protected NumberEvaluator ry;

            /// <summary>
            /// rx and ry are read before FromXml moves the reader off the element.
            /// </summary>
            public static RectItem Parse(XmlReader reader)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("rect"))
                {
                    RectItem item = new RectItem();
                    item.rx = NumberEvaluator.Parse(reader.GetAttribute("rx"));
                    item.ry = NumberEvaluator.Parse(reader.GetAttribute("ry"));
                    item.FromXml(reader);
                    return item;
                }
                return null;
            }

            /// <summary>
            /// No position or size is set, so the rectangle covers the whole bounds. It has no
            /// fill.
            /// </summary>
            public static RectItem CreateStrokeRect(Color strokeColor, float strokeWidth)
            {
                return new RectItem() {
                    strokeColor = new ColorEvaluator(strokeColor),
                    strokeWidth = new NumberEvaluator(strokeWidth)
                };
            }

            public RectItem()
            {
                rx = ry = null;
            }

            /// <summary>
            /// Adds the rounded rectangle built by Bezier.Create under the accumulated transform.
            /// </summary>
            public override void Clip(EffectPaintEventArgs e, GraphicsPath path, Transform transform)
            {
                RectangleF r = EvaluateRect(e);
                if (r.Width > 0 && r.Height >= 0)
                {
                    PointF rad = EvaluateR(e);
                    transform.Append(EvaluateTransform(e));
                    using (GraphicsPath gp = Bezier.Create(r, rad.X, rad.Y))
                    {
                        gp.Transform(transform.ToMatrix());
                        path.AddPath(gp, false);
                    }
                }
            }

            /// <summary>
            /// Fill and stroke both use the radii from EvaluateR. They are drawn inside one saved
            /// state when there is a clip or a transform.
            /// </summary>
            public override void Paint(EffectPaintEventArgs e)
            {
                RectangleF r = EvaluateRect(e);
                if (r.Width > 0 && r.Height > 0)
                {
                    Transform t = EvaluateTransform(e);
                    PointF rad = EvaluateR(e);

                    object st = null;
                    if (clip != null || !t.IsIdentity)
                    {
                        st = e.Device.SaveGState();
                        if (clip != null) EvaluateClip(e);
                        e.Device.Concat(t);
                    }

                    if (fillColor != null)
                    {
                        Color fc = EvaluateFillColor(e);
                        if (!fc.IsEmpty)
                        {
                            using (Brush s = new SolidBrush(fc))
                            {
                                e.Device.FillRectangle(s, r, rad.X, rad.Y);
                            }
                        }
                    }
                    if (strokeColor != null)
                    {
                        Color sc = EvaluateStrokeColor(e);
                        float stw = EvaluateStrokeWidth(e);
                        if (!sc.IsEmpty && stw >= 0)
                        {
                            using (Pen p = new Pen(sc, stw))
                            {
                                e.Device.DrawRectangle(p, r, rad.X, rad.Y, EvaluateStrokeBlur(e));
                            }
                        }
                    }

                    if (st != null) e.Device.RestoreGState(st);
                }
            }

            public override void ToXml(XmlWriter writer)
            {
                writer.WriteStartElement("rect");
                if (rx != null)
                {
                    writer.WriteAttributeString("rx", rx.ToString());
                }
                if (ry != null)
                {
                    writer.WriteAttributeString("ry", ry.ToString());
                }
                base.ToXml(writer);
                writer.WriteEndElement();
            }

            /// <summary>
            /// When only one radius is given, both radii take its value: rx evaluating to 6 with no
            /// ry gives (6,6). rx is evaluated with the bounds width and ry with the bounds height;
            /// with neither given, both are 0.
            /// </summary>
            protected PointF EvaluateR(EffectPaintEventArgs e)
            {
                PointF rad = PointF.Empty;
                if (rx != null)
                {
                    rad.X = rx.Evaluate(e.Bounds.Width, e.Variables);
                    if (ry == null) rad.Y = rad.X;
                }
                if (ry != null)
                {
                    rad.Y = ry.Evaluate(e.Bounds.Height, e.Variables);
                    if (rx == null) rad.X = rad.Y;
                }
                return rad;
            }
        }

        /// <summary>
        /// An ellipse inscribed in the rectangle from RectBItem.
        /// </summary>
        public class EllipseItem : RectBItem
        {
            public static EllipseItem Parse(XmlReader reader)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("ellipse"))
                {
                    EllipseItem item = new EllipseItem();
                    item.FromXml(reader);
                    return item;
                }
                return null;
            }

            public EllipseItem()
            {
                x = y = width = height = null;
            }

            /// <summary>
            /// Adds the ellipse under the accumulated transform.
            /// </summary>
            public override void Clip(EffectPaintEventArgs e, GraphicsPath path, Transform transform)
            {
                RectangleF r = EvaluateRect(e);
                if (r.Width > 0 && r.Height >= 0)
                {
                    transform.Append(EvaluateTransform(e));
                    using (GraphicsPath gp = new GraphicsPath())
                    {
                        gp.AddEllipse(r);
                        gp.Transform(transform.ToMatrix());
                        path.AddPath(gp, false);
                    }
                }
            }

            public override void Paint(EffectPaintEventArgs e)
            {
                RectangleF r = EvaluateRect(e);
                if (r.Width > 0 && r.Height > 0)
                {
                    Transform t = EvaluateTransform(e);

                    object st = null;
                    if (clip != null || !t.IsIdentity)
                    {
                        st = e.Device.SaveGState();
                        if (clip != null) EvaluateClip(e);
                        e.Device.Concat(t);
                    }

                    if (fillColor != null)
                    {
                        Color fc = EvaluateFillColor(e);
                        if (!fc.IsEmpty)
                        {
                            using (Brush s = new SolidBrush(fc))
                            {
                                e.Device.FillEllipse(s, r);
                            }
                        }
                    }
                    if (strokeColor != null)
                    {
                        Color sc = EvaluateStrokeColor(e);
                        float stw = EvaluateStrokeWidth(e);
                        if (!sc.IsEmpty && stw >= 0)
                        {
                            using (Pen p = new Pen(sc, stw))
                            {
                                // The stroke is drawn with a blur of 0, so a strokeBlur value has
                                // no effect on ellipses.
                                e.Device.DrawEllipse(p, r, 0f);
                            }
                        }
                    }

                    if (st != null) e.Device.RestoreGState(st);
                }
            }

            /// <summary>
            /// Writes only the element and the inherited attributes, because an ellipse has no
            /// attributes of its own.
            /// </summary>
            public override void ToXml(XmlWriter writer)
            {
                writer.WriteStartElement("ellipse");
                base.ToXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
