/*
 * Holds the editable properties of a text annotation and records, per property, whether a setter
 * has changed it since the last reset. Most setters store the value and raise a flag only when the
 * new value differs from the stored one, while TextBoxWidth and TextHeightInMeters raise theirs on
 * every assignment. A caller sets properties, reads the individual flags or IsAnySettingChanged to
 * learn what to apply, and then calls ResetToCleanState. Only ResetToCleanState clears a flag, so
 * changing Text from "A" to "B" and back to "A" still leaves TextChanged true.
 */
using System;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

using DrawingColor = System.Drawing.Color;
using DrawingFont = System.Drawing.Font;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class AnnotationSettings : ITextNote, IText3d, IEquatable<IText3d>, IEquatable<ITextNote>
    {
        public string Text
        {
            get => text;
            set
            {
                // String inequality compares characters, so assigning a separate string with the
                // same content is not a change, while null and an empty string do count as
                // different.
                if (value != text)
                {
                    text = value;
                    TextChanged = true;
                }
            }
        }

        public DrawingFont TextFont
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public bool TextChanged { get; private set; }

        public DrawingColor TextColor
        {
            get => textColor;
            set
            {
                // System.Drawing.Color equality also compares how the color was built, so a named
                // color and the same ARGB value made with FromArgb count as a change.
                if (value != textColor)
                {
                    textColor = value;
                    TextColorChanged = true;
                }
            }
        }

        public bool HasFillColor
        {
            get => hasFillColor;
            set
            {
                if (value != hasFillColor)
                {
                    hasFillColor = value;
                    HasFillColorChanged = true;
                }
            }
        }

        public DrawingColor FillColor
        {
            get => fillColor;
            set
            {
                if (value != fillColor)
                {
                    fillColor = value;
                    FillColorChanged = true;
                }
            }
        }

        public bool HasBorderColor
        {
            get => hasBorderColor;
            set
            {
                if (value != hasBorderColor)
                {
                    hasBorderColor = value;
                    HasBorderColorChanged = true;
                }
            }
        }

        public DrawingColor BorderColor
        {
            get => borderColor;
            set
            {
                if (value != borderColor)
                {
                    borderColor = value;
                    BorderColorChanged = true;
                }
            }
        }

        public ITextNote DeepCopy() => throw new NotImplementedException();
        IText3d IText3d.DeepCopy() => DeepCopy();

        /// <summary>
        /// These five flags have no public getter, so outside code sees them only through
        /// IsAnySettingChanged.
        /// </summary>
        private bool textBoxWidthChanged;
        private bool textLocationChanged;
        private bool verticalAlignmentChanged;
        private bool leaderLineEndLocationChanged;
        private bool leaderLineColorChanged;
        /// <summary>
        /// Public flags with private setters are changed only by this class's own setters and by
        /// ResetToCleanState.
        /// </summary>
        public bool TextColorChanged { get; private set; }
        public bool FillColorChanged { get; private set; }
        public bool BorderColorChanged { get; private set; }
        public bool HasFillColorChanged { get; private set; }
        public bool HasBorderColorChanged { get; private set; }

        private string text;
        private DrawingColor textColor;
        private bool hasFillColor;
        private DrawingColor fillColor;
        private bool hasBorderColor;
        private DrawingColor borderColor;

        private int textBoxWidth;
        private DrawingFont font;
        private Vector3d textLocation;
        private TextHorizontalAlignment horizontalAlignment;
        private TextVerticalAlignment verticalAlignment;
        private Vector3d leaderLineEndLocation;
        private DrawingColor leaderLineColor;

        public int TextBoxWidth
        {
            get => textBoxWidth;
            // There is no comparison here, so assigning the width it already has still marks it
            // changed.
            set
            {
                textBoxWidth = value;
                textBoxWidthChanged = true;
            }
        }

        public DrawingFont Font
        {
            get => font;
            set
            {
                // Fonts are compared by reference: the same instance is ignored, but a new Font
                // with the same family and size still raises FontChanged.
                if (!ReferenceEquals(value, font))
                {
                    font = value;
                    FontChanged = true;
                }
            }
        }

        public bool FontChanged { get; private set; }

        public Vector3d TextLocation
        {
            get => textLocation;
            set
            {
                // Reference comparison: a different location object with equal coordinates still
                // counts as a change.
                if (!ReferenceEquals(value, textLocation))
                {
                    textLocation = value;
                    textLocationChanged = true;
                }
            }
        }

        public TextHorizontalAlignment HorizontalAlignment
        {
            get => horizontalAlignment;
            set
            {
                if (value != horizontalAlignment)
                {
                    horizontalAlignment = value;
                    HorizontalAlignmentChanged = true;
                }
            }
        }

        public bool HorizontalAlignmentChanged { get; private set; }

        public TextVerticalAlignment VerticalAlignment
        {
            get => verticalAlignment;
            set
            {
                // Compares against the getter, which returns the same backing field.
                if (value != VerticalAlignment)
                {
                    verticalAlignment = value;
                    verticalAlignmentChanged = true;
                }
            }
        }

        public Vector3d LeaderLineEndLocation
        {
            get => leaderLineEndLocation;
            set
            {
                if (!ReferenceEquals(value, leaderLineEndLocation))
                {
                    leaderLineEndLocation = value;
                    leaderLineEndLocationChanged = true;
                }
            }
        }

        public DrawingColor LeaderLineColor
        {
            get => leaderLineColor;
            set
            {
                if (value != LeaderLineColor)
                {
                    leaderLineColor = value;
                    leaderLineColorChanged = true;
                }
            }
        }

        /// <summary>
        /// True while any of the public or private change flags is set; it stays true until
        /// ResetToCleanState runs.
        /// </summary>
        public bool IsAnySettingChanged => TextChanged ||
                                           TextColorChanged ||
                                           FillColorChanged ||
                                           BorderColorChanged ||
                                           HasFillColorChanged ||
                                           HasBorderColorChanged ||
                                           textBoxWidthChanged ||
                                           FontChanged ||
                                           textLocationChanged ||
                                           HorizontalAlignmentChanged ||
                                           verticalAlignmentChanged ||
                                           leaderLineEndLocationChanged ||
                                           leaderLineColorChanged;
        private float textHeightInMeters;
        /// <summary>
        /// There is no separate height flag: every assignment, even of the current height, raises
        /// FontChanged.
        /// </summary>
        public float TextHeightInMeters
        {
            get => textHeightInMeters;
            set
            {
                textHeightInMeters = value;
                FontChanged = true;
            }
        }

        /// <summary>
        /// Clears every flag that IsAnySettingChanged reads but keeps all values, so after this
        /// call only later edits are reported.
        /// </summary>
        public void ResetToCleanState()
        {
            TextChanged = false;
            TextColorChanged = false;
            FillColorChanged = false;
            BorderColorChanged = false;
            HasFillColorChanged = false;
            HasBorderColorChanged = false;
            textBoxWidthChanged = false;
            FontChanged = false;
            textLocationChanged = false;
            HorizontalAlignmentChanged = false;
            verticalAlignmentChanged = false;
            leaderLineEndLocationChanged = false;
            leaderLineColorChanged = false;
        }

        public bool Equals(IText3d other)
        {
            throw new NotImplementedException();
        }

        public bool Equals(ITextNote other)
        {
            throw new NotImplementedException();
        }
    }
}
