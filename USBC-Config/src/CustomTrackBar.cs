/*
 * Draws and drives a custom slider control: an integer Value kept between Minimum and Maximum is
 * shown as an arrow-shaped slider on a bevelled track, with optional tick marks and numeric labels
 * on either side, laid out horizontally or vertically. OnPaint works out the whole layout from the
 * client size on each repaint and stores the slider's rectangle in m_SliderRect, which the mouse
 * handlers use for hit testing, so input depends on the most recent paint. A press on the slider
 * starts a drag that OnMouseMove turns back into a Value with the inverse of the painting formula,
 * while a press elsewhere pages by LargeChange. User-driven changes raise Scroll through OnScroll,
 * whereas setting Value in code only repaints. The font is taken from the MainForm passed to the
 * constructor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace USBClipboard
{
    public class CustomTrackBar : Control
    {
        MainForm CallerForm;

        /// <summary>
        /// Takes the owning MainForm for its font settings and applies the defaults: a range of
        /// 0..10 from the field initialisers, LargeChange 2, SmallChange 1, a 16x16 slider, and
        /// ticks and labels at every value below the track.
        /// </summary>
        public CustomTrackBar(MainForm Caller)
        {
            CallerForm = Caller;

            // The control subscribes to its own mouse events, and these three handlers carry all
            // of the drag and paging behaviour.
            MouseDown += OnMouseDown;
            MouseUp += OnMouseUp;
            MouseMove += OnMouseMove;

            // DoubleBuffer together with AllPaintingInWmPaint paints off-screen to avoid flicker
            // while dragging, and ResizeRedraw repaints on every size change, which matters
            // because OnPaint works out the layout purely from the client size.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // Label sizes in OnPaint are measured with this font, so the MainForm's FontName and
            // FontSize (in points) decide how much room the label bands take.
            Font = new System.Drawing.Font(CallerForm.FontName, CallerForm.FontSize, FontStyle.Regular, GraphicsUnit.Point, 0);
            ForeColor = SystemColors.ControlText;

            BackColor = SystemColors.Control;
            TrackerOrientation = Orientation.Horizontal;

            TrackColour = SystemColors.ControlText;
            TrackHeight = 3;
            TrackMargin = 6;

            SliderSize = new Size(16, 16);
            SliderColour = SystemColors.Control;

            TickColour = SystemColors.ControlText;
            TickHeight = 4;
        }

        /// <summary>
        /// Bounds of the slider as last painted, written at the end of OnPaint and read by the
        /// mouse handlers and DrawSlider; it starts empty, so no press can hit the slider before
        /// the first paint.
        /// </summary>
        private RectangleF m_SliderRect = RectangleF.Empty;
        /// <summary>
        /// Offset along the track axis from the slider's left edge (horizontal) or top edge
        /// (vertical) to the point where it was grabbed.
        /// </summary>
        private float m_MousePosInSlider = -1;
        /// <summary>
        /// True from a press on the slider until the next mouse-up; OnMouseMove only drags while
        /// this is set.
        /// </summary>
        private bool m_MouseLeftDown;
        /// <summary>
        /// Colour DrawSlider actually paints with: lightened on mouse-down, reset to SliderColour
        /// on mouse-up.
        /// </summary>
        private Color m_CurrentSliderColour = SystemColors.Control;

        private int m_Value;
        /// <summary>
        /// Clamps into [Minimum, Maximum] and repaints only when the incoming value differs from
        /// the stored one; with the range 0..10, setting 14 stores 10. The setter does not raise
        /// Scroll, so the mouse handlers call OnScroll themselves.
        /// </summary>
        public int Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                if (m_Value != value)
                {
                    if (value < m_Minimum)
                    {
                        m_Value = m_Minimum;
                    }
                    else if (value > m_Maximum)
                    {
                        m_Value = m_Maximum;
                    }
                    else
                    {
                        m_Value = value;
                    }

                    Invalidate();
                }
            }

        }

        private int m_Minimum;
        /// <summary>
        /// Keeps Minimum &lt;= Maximum and Minimum &lt;= Value by pushing the other fields up
        /// rather than rejecting the input: Minimum = 12 with Maximum 10 and Value 5 gives
        /// 12/12/12. The fields are written directly, so no nested clamping runs.
        /// </summary>
        public int Minimum
        {
            get
            {
                return m_Minimum;
            }
            set
            {
                m_Minimum = value;

                if (m_Minimum > m_Maximum)
                {
                    m_Maximum = m_Minimum;
                }

                if (m_Minimum > m_Value)
                {
                    m_Value = m_Minimum;
                }
                Invalidate();
            }
        }

        private int m_Maximum = 10;
        /// <summary>
        /// Mirror of Minimum that pulls Value and then Minimum down to a lower Maximum: Maximum = 3
        /// with Minimum 5 and Value 7 gives Minimum, Value and Maximum all equal to 3.
        /// </summary>
        public int Maximum
        {
            get
            {
                return m_Maximum;
            }
            set
            {
                m_Maximum = value;

                if (m_Maximum < m_Value)
                {
                    m_Value = m_Maximum;
                }
                if (m_Maximum < m_Minimum)
                {
                    m_Minimum = m_Maximum;
                }

                Invalidate();
            }
        }

        private int m_LargeChange = 2;
        /// <summary>
        /// Step applied by a press on the track beside the slider; it is held at 1 or more, so such
        /// a press always asks for movement.
        /// </summary>
        public int LargeChange
        {
            get
            {
                return m_LargeChange;
            }
            set
            {
                m_LargeChange = value;

                if (m_LargeChange < 1)
                {
                    m_LargeChange = 1;
                }
            }
        }

        private int m_SmallChange = 1;
        /// <summary>
        /// Held at 1 or more; smaller values are replaced by 1.
        /// </summary>
        public int SmallChange
        {
            get
            {
                return m_SmallChange;
            }
            set
            {
                m_SmallChange = value;

                if (m_SmallChange < 1)
                {
                    m_SmallChange = 1;
                }
            }
        }

        private Size m_TrackerSize;
        /// <summary>
        /// Height is raised to Width whenever the slider would be wider than tall, so 20x10 is
        /// stored as 20x20. SliderSize.Width also sets the half-width inset of the tick and label
        /// bands in both orientations.
        /// </summary>
        public Size SliderSize
        {
            get
            {
                return m_TrackerSize;
            }
            set
            {
                if (m_TrackerSize != value)
                {
                    m_TrackerSize = value;

                    if (m_TrackerSize.Width > m_TrackerSize.Height)
                    {
                        m_TrackerSize.Height = m_TrackerSize.Width;
                    }

                    Invalidate();
                }
            }
        }

        private Color m_SliderColour;
        /// <summary>
        /// Also overwrites m_CurrentSliderColour, so a change made while the mouse is held replaces
        /// the lightened pressed colour until the next mouse-down.
        /// </summary>
        public Color SliderColour
        {
            get
            {
                return m_SliderColour;
            }
            set
            {
                if (value != m_SliderColour)
                {
                    m_SliderColour = value;
                    m_CurrentSliderColour = value;
                    Invalidate();
                }
            }
        }

        private Orientation m_Orientation;
        /// <summary>
        /// Swapping Width and Height keeps the long side along the track, so a 150x45 control
        /// switched to Vertical becomes 45x150. The swap happens only when the orientation actually
        /// changes.
        /// </summary>
        public Orientation TrackerOrientation
        {
            get
            {
                return m_Orientation;
            }
            set
            {
                if (value != m_Orientation)
                {
                    m_Orientation = value;

                    if (m_Orientation == Orientation.Horizontal)
                    {
                        if (Width < Height)
                        {
                            int w = Width;
                            Width = Height;
                            Height = w;
                        }
                    }
                    else
                    {
                        if (Width > Height)
                        {
                            int w = Width;
                            Width = Height;
                            Height = w;
                        }
                    }

                    Invalidate();
                }
            }
        }

        private int m_TrackMargin;
        /// <summary>
        /// Thickness of the track line in pixels, held at 1 or more and then at no more than
        /// SliderSize.Height; the upper clamp runs last, so it wins when the two bounds conflict.
        /// </summary>
        public int TrackHeight
        {
            get
            {
                return m_TrackHeight;
            }
            set
            {
                if (m_TrackHeight != value)
                {
                    m_TrackHeight = value;
                    if (m_TrackHeight < 1)
                    {
                        m_TrackHeight = 1;
                    }
                    if (m_TrackHeight > SliderSize.Height)
                    {
                        m_TrackHeight = SliderSize.Height;
                    }
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gap kept clear at both ends of the track; negative values become 0. OnPaint and
        /// OnMouseMove both subtract it from each end of the control's length, so the two must stay
        /// in step.
        /// </summary>
        public int TrackMargin
        {
            get
            {
                return m_TrackMargin;
            }
            set
            {
                if (m_TrackMargin != value)
                {
                    m_TrackMargin = value;
                    if (m_TrackMargin < 0)
                    {
                        m_TrackMargin = 0;
                    }
                    Invalidate();
                }
            }
        }

        private int m_TrackHeight;
        private Color m_TrackColour;
        public Color TrackColour
        {
            get
            {
                return m_TrackColour;
            }
            set
            {
                if (value != m_TrackColour)
                {
                    m_TrackColour = value;
                    Invalidate();
                }
            }
        }

        private Color m_TickColor = SystemColors.ControlDarkDark;
        public Color TickColour
        {
            get
            {
                return m_TickColor;
            }
            set
            {
                if (m_TickColor != value)
                {
                    m_TickColor = value;
                    Invalidate();
                }
            }
        }

        private int m_TickFrequency = 1;
        /// <summary>
        /// Value step between ticks and labels, held at 1 or more; DrawTicks and DrawTicksText use
        /// it as a divisor, including in an integer % test, which needs it to be nonzero.
        /// </summary>
        public int TickFrequency
        {
            get
            {
                return m_TickFrequency;
            }
            set
            {
                if (m_TickFrequency != value)
                {
                    m_TickFrequency = value;
                    if (m_TickFrequency < 1)
                    {
                        m_TickFrequency = 1;
                    }
                    Invalidate();
                }
            }
        }

        private int m_TickHeight = 2;
        /// <summary>
        /// Length of each tick mark across the track, held at 1 or more.
        /// </summary>
        public int TickHeight
        {
            get
            {
                return m_TickHeight;
            }
            set
            {
                if (m_TickHeight != value)
                {
                    m_TickHeight = value;
                    if (m_TickHeight < 1)
                    {
                        m_TickHeight = 1;
                    }
                    Invalidate();
                }
            }
        }

        private TickStyle m_TickStyle = TickStyle.BottomRight;
        /// <summary>
        /// Chooses where tick marks go: TopLeft means above the track when horizontal and left of
        /// it when vertical, BottomRight means below or right, Both means each side, and any other
        /// value draws no ticks.
        /// </summary>
        public TickStyle TickStyle
        {
            get
            {
                return m_TickStyle;
            }
            set
            {
                if (m_TickStyle != value)
                {
                    m_TickStyle = value;
                    Invalidate();
                }
            }
        }

        private TickStyle m_TickTextStyle = TickStyle.BottomRight;
        /// <summary>
        /// The same choice for the numeric labels, made independently of TickStyle; on a given side
        /// the labels are placed outside any ticks.
        /// </summary>
        public TickStyle TickTextStyle
        {
            get
            {
                return m_TickTextStyle;
            }
            set
            {
                if (m_TickTextStyle != value)
                {
                    m_TickTextStyle = value;
                    Invalidate();
                }
            }
        }




        /// <summary>
        /// A press inside the last painted slider rectangle starts a drag, and a press anywhere
        /// else pages Value by LargeChange toward the press. The slider is lightened in either case
        /// and restored by OnMouseUp. Which mouse button was pressed is not inspected.
        /// </summary>
        private void OnMouseDown(object Sender, MouseEventArgs EvtArgs)
        {
            int Incr = 0;
            PointF P = new PointF(EvtArgs.X, EvtArgs.Y);

            m_CurrentSliderColour = ControlPaint.Light(SliderColour);

            // m_SliderRect comes from the previous OnPaint; before the first paint it is empty, so
            // every press takes the paging branch.
            if (m_SliderRect.Contains(P))
            {
                if (!m_MouseLeftDown)
                {
                    m_MouseLeftDown = true;
                    // Capturing the mouse keeps MouseMove and MouseUp arriving while the pointer
                    // is dragged outside the control.
                    Capture = true;

                    switch (TrackerOrientation)
                    {
                        case Orientation.Horizontal:
                            // Remembers where inside the slider it was grabbed, so OnMouseMove
                            // moves the slider by that point instead of snapping its edge to the
                            // pointer: with the slider's left edge at 57 and a press at 62, the
                            // offset is 5.
                            m_MousePosInSlider = P.X - m_SliderRect.X;
                            break;
                        case Orientation.Vertical:
                            m_MousePosInSlider = P.Y - m_SliderRect.Y;
                            break;
                    }
                }
            }
            else
            {
                int LC = LargeChange;

                // Vertical is inverted relative to horizontal because Maximum is drawn at the top:
                // a press above the slider raises Value and a press below lowers it. A press level
                // with the slider along the track but off it gives 0.
                switch (TrackerOrientation)
                {
                    case Orientation.Horizontal:
                        if (P.X < m_SliderRect.X)
                        {
                            Incr = -LC;
                        }
                        else if (P.X > m_SliderRect.X + m_SliderRect.Width)
                        {
                            Incr = LC;
                        }
                        else
                        {
                            Incr = 0;
                        }
                        break;
                    case Orientation.Vertical:
                        if (P.Y < m_SliderRect.Y)
                        {
                            Incr = LC;
                        }
                        else if (P.Y > m_SliderRect.Y + m_SliderRect.Height)
                        {
                            Incr = -LC;
                        }
                        else
                        {
                            Incr = 0;
                        }
                        break;
                }

                // The Value setter clamps the sum, so Value 9 plus LargeChange 2 with Maximum 10
                // gives 10. Scroll is raised whenever Incr is nonzero, without comparing the old
                // and new Value.
                Invalidate();
                Value += Incr;

                if (Incr != 0)
                {
                    OnScroll();
                }
            }
        }


        /// <summary>
        /// Ends any drag, releases capture and restores the normal slider colour; it runs for every
        /// release, whether or not a drag was in progress.
        /// </summary>
        private void OnMouseUp(object Sender, MouseEventArgs EvtArgs)
        {
            m_CurrentSliderColour = SliderColour;
            m_MouseLeftDown = false;
            Capture = false;
            Invalidate();
        }

        /// <summary>
        /// While dragging, converts the pointer position back into a Value using the same geometry
        /// OnPaint uses to place the slider, then raises Scroll only if Value changed.
        /// </summary>
        private void OnMouseMove(object Sender, MouseEventArgs EvtArgs)
        {
            int NewValue = 0;
            int Range = 0;

            PointF P = new PointF(EvtArgs.X, EvtArgs.Y);

            if (m_MouseLeftDown)
            {
                float SliderPos;

                if (TrackerOrientation == Orientation.Horizontal)
                {
                    // Range is how far the slider's leading edge can travel: the control's length
                    // minus both margins minus the slider. With Width 200, TrackMargin 6 and a
                    // 16-wide slider, 200 - 12 - 16 = 172.
                    Range = Width - TrackMargin * 2 - SliderSize.Width;
                    SliderPos = P.X - m_MousePosInSlider;
                }
                else
                {
                    Range = Height - TrackMargin * 2 - SliderSize.Height;
                    // Measured from the bottom, because Minimum sits at the bottom. The slider's
                    // top is P.Y minus the grab offset, so Height minus (that top plus
                    // SliderSize.Height) is the gap between the slider's lower edge and the
                    // control's bottom.
                    SliderPos = (Height - P.Y) + m_MousePosInSlider - SliderSize.Height;
                }

                // Positions at or beyond either end snap straight to the limits, which keeps the
                // result in range and keeps those cases out of the division below.
                if (SliderPos >= TrackMargin + Range)
                {
                    NewValue = Maximum - Minimum;
                }
                else if (SliderPos <= TrackMargin)
                {
                    NewValue = 0;
                }
                else
                {
                    // Maps the slider offset linearly onto the value span and rounds to the
                    // nearest value by adding 0.5 before truncating. With Range 172, span 0..10
                    // and SliderPos 49: (49 - 6) * 10 / 172 = 2.5, plus 0.5 gives 3.0, so NewValue
                    // is 3.
                    NewValue = (int)(((SliderPos - TrackMargin) * (Maximum - Minimum)) / Range + 0.5);
                }

                int Old = Value;
                // NewValue is an offset from Minimum, so adding Minimum gives the absolute value,
                // and the setter clamps it once more.
                Value = Minimum + NewValue;
                Invalidate();
                if (Old != Value)
                {
                    OnScroll();
                }
            }
        }

        public event EventHandler Scroll;
        /// <summary>
        /// Public and virtual, raising Scroll with a fresh EventArgs; within this class it is
        /// called only from the two mouse handlers.
        /// </summary>
        public virtual void OnScroll()
        {
            if (Scroll != null)
            {
                Scroll(this, new EventArgs());
            }
        }

        /// <summary>
        /// Lays the control out as bands stacked across the track: labels, ticks, the slider row
        /// with the track through its middle, ticks, then labels, each band present only when its
        /// style asks for it. TickPos is the running offset across the track, Y when horizontal and
        /// X when vertical. The slider rectangle computed here is stored for hit testing and drawn
        /// last, over the track.
        /// </summary>
        protected override void OnPaint(PaintEventArgs EvtArgs)
        {
            Brush Br;
            RectangleF SliderRect;
            RectangleF DefinedRect;
            RectangleF TickRect;
            Rectangle CoreRect;
            float SliderPos;
            float TickPos = 0;
            float TickmaxWidth = 0;

            Br = new SolidBrush(BackColor);
            EvtArgs.Graphics.FillRectangle(Br, ClientRectangle);
            Br.Dispose();

            if (TrackerOrientation == Orientation.Horizontal)
            {
                // CoreRect is the client area shortened by TrackMargin at each end; the track
                // spans all of it, while the slider's left edge travels across CoreRect.Width
                // minus the slider width.
                CoreRect = Rectangle.Inflate(ClientRectangle, -TrackMargin, 0);

                TickPos = 0;
                // The label band's height is taken from Maximum's text in the control font, and
                // every label shares that band.
                float TextHeight = EvtArgs.Graphics.MeasureString(Maximum.ToString(), Font).Height;

                if (TickTextStyle == TickStyle.TopLeft || TickTextStyle == TickStyle.Both)
                {
                    DefinedRect = new RectangleF(CoreRect.Left, TickPos, CoreRect.Width, TextHeight);
                    // Insetting by half the slider width puts the first and last tick under the
                    // slider's centre at Minimum and Maximum; with a 16-wide slider the ticks
                    // start 8 pixels into CoreRect.
                    DefinedRect.Inflate(-SliderSize.Width / 2, 0);

                    TickPos += TextHeight;

                    DrawTicksText(EvtArgs.Graphics, DefinedRect);
                }

                if (TickStyle == TickStyle.TopLeft || TickStyle == TickStyle.Both)
                {
                    DefinedRect = new RectangleF(CoreRect.Left, TickPos, CoreRect.Width, TickHeight);
                    DefinedRect.Inflate(-SliderSize.Width / 2, 0);
                    // The extra 1 leaves a one-pixel gap between the ticks and the slider row.
                    TickPos += TickHeight + 1;

                    DrawTicks(EvtArgs.Graphics, DefinedRect);
                }

                // Equal limits would divide by zero below, so the slider is parked at the start.
                if (Maximum == Minimum)
                {
                    SliderPos = CoreRect.Left;
                }
                else
                {
                    // Integer arithmetic that multiplies before dividing so the fraction survives.
                    // With CoreRect from 6 to 194 (Width 188), a 16-wide slider and Value 3 of
                    // 0..10, the offset is 172 * 3 / 10 = 51, giving SliderPos 57.
                    SliderPos = CoreRect.Left + (CoreRect.Width - SliderSize.Width) * (Value - Minimum) / (Maximum - Minimum);
                }

                SliderRect = new RectangleF(SliderPos, TickPos, SliderSize.Width, SliderSize.Height);
                // The track is centred on the slider row: its top is the row's middle minus half
                // the track height, both halved by integer division. With the row at 4, slider
                // height 16 and track 3, that is 4 + 8 - 1 = 11.
                DefinedRect = new RectangleF(CoreRect.Left, TickPos + (SliderSize.Height / 2) - (TrackHeight / 2), CoreRect.Width, TrackHeight);

                DrawTrack(EvtArgs.Graphics, DefinedRect);
                TickPos += SliderSize.Height;

                if (TickStyle == TickStyle.BottomRight || TickStyle == TickStyle.Both)
                {
                    // The same one-pixel gap below the slider row as above it.
                    TickPos++;
                    DefinedRect = new RectangleF(CoreRect.Left, TickPos, CoreRect.Width, TickHeight);
                    DefinedRect.Inflate(-SliderSize.Width / 2, 0);

                    TickPos += TickHeight;

                    DrawTicks(EvtArgs.Graphics, DefinedRect);
                }

                if (TickTextStyle == TickStyle.BottomRight || TickTextStyle == TickStyle.Both)
                {
                    DefinedRect = new RectangleF(CoreRect.Left, TickPos, CoreRect.Width, TextHeight);
                    DefinedRect.Inflate(-SliderSize.Width / 2, 0);

                    TickPos += TextHeight;

                    DrawTicksText(EvtArgs.Graphics, DefinedRect);
                }
            }
            else
            {
                // Vertical layout uses the same bands stacked left to right, with the track
                // running down CoreRect, which is shortened by TrackMargin at top and bottom.
                CoreRect = Rectangle.Inflate(ClientRectangle, 0, -TrackMargin);

                TickPos = 0;

                // The label column's width comes from Maximum's text, and every label column uses
                // it.
                TickmaxWidth = EvtArgs.Graphics.MeasureString(m_Maximum.ToString(), Font).Width;

                if (TickTextStyle == TickStyle.TopLeft || TickTextStyle == TickStyle.Both)
                {
                    DefinedRect = new RectangleF(TickPos, CoreRect.Top, TickmaxWidth, CoreRect.Height);
                    DefinedRect.Inflate(0, -SliderSize.Width / 2);
                    TickPos += TickmaxWidth;

                    DrawTicksText(EvtArgs.Graphics, DefinedRect);
                }

                if (TickStyle == TickStyle.TopLeft || TickStyle == TickStyle.Both)
                {
                    DefinedRect = new RectangleF(TickPos, CoreRect.Top, TickHeight, CoreRect.Height);
                    DefinedRect.Inflate(0, -SliderSize.Width / 2);
                    TickPos += TickHeight + 1;

                    DrawTicks(EvtArgs.Graphics, DefinedRect);
                }

                if (Maximum == Minimum)
                {
                    SliderPos = CoreRect.Bottom;
                }
                else
                {
                    // Inverted so that Minimum sits at the bottom: at Value == Minimum the
                    // slider's top is CoreRect.Bottom - SliderSize.Height, and it rises by
                    // CoreRect.Height - SliderSize.Height over the full span.
                    SliderPos = CoreRect.Bottom - SliderSize.Height - (CoreRect.Height - SliderSize.Height) * (Value - Minimum) / (Maximum - Minimum);
                }

                // Width and height are taken from SliderSize in swapped order here, because the
                // slider is drawn pointing sideways.
                SliderRect = new RectangleF(TickPos, SliderPos, SliderSize.Height, SliderSize.Width);
                DefinedRect = new RectangleF(TickPos + SliderSize.Height / 2 - TrackHeight / 2, CoreRect.Top, TrackHeight, CoreRect.Height);

                DrawTrack(EvtArgs.Graphics, DefinedRect);
                TickPos += SliderSize.Height;

                if (TickStyle == TickStyle.BottomRight || TickStyle == TickStyle.Both)
                {
                    TickPos++;
                    DefinedRect = new RectangleF(TickPos, CoreRect.Top, TickHeight, CoreRect.Height);
                    DefinedRect.Inflate(0, -SliderSize.Width / 2);
                    TickPos += TickHeight;

                    DrawTicks(EvtArgs.Graphics, DefinedRect);
                }

                if (TickTextStyle == TickStyle.BottomRight || TickTextStyle == TickStyle.Both)
                {
                    DefinedRect = new RectangleF(TickPos, CoreRect.Top, TickmaxWidth, CoreRect.Height);
                    DefinedRect.Inflate(0, -SliderSize.Width / 2);

                    TickPos += TickmaxWidth;

                    DrawTicksText(EvtArgs.Graphics, DefinedRect);
                }

            }

            // DrawSlider reads this field rather than the local, so the assignment has to come
            // before the call; the mouse handlers also rely on it between paints.
            m_SliderRect = SliderRect;
            DrawSlider(EvtArgs.Graphics);
        }

        /// <summary>
        /// Draws a bevelled groove as three overlapping lines along the rectangle's top
        /// (horizontal) or left (vertical) edge: a dark line, then a very light one shifted one
        /// pixel down or right, then the plain track colour. Drawing the plain line last covers all
        /// but thin dark and light fringes, which is what gives the bevel.
        /// </summary>
        private void DrawTrack(Graphics G, RectangleF DefinedRect)
        {
            Color BorderColour = ControlPaint.DarkDark(TrackColour);
            Pen TrackPen;

            Color TrackDark = ControlPaint.Dark(TrackColour);
            Color TrackNormal = TrackColour;
            Color TrackLight = ControlPaint.Light(TrackColour);
            Color TrackLightLight = ControlPaint.LightLight(TrackColour);


            if (TrackerOrientation == Orientation.Horizontal)
            {
                TrackPen = new Pen(TrackDark);
                TrackPen.Width = TrackHeight + 1;
                G.DrawLine(TrackPen, DefinedRect.Left - 1, DefinedRect.Top, DefinedRect.Right, DefinedRect.Top);
                TrackPen.Dispose();

                TrackPen = new Pen(TrackLightLight);
                TrackPen.Width = TrackHeight;
                G.DrawLine(TrackPen, DefinedRect.Left, DefinedRect.Top + 1, DefinedRect.Right + 1, DefinedRect.Top + 1);
                TrackPen.Dispose();


                TrackPen = new Pen(TrackNormal);
                TrackPen.Width = TrackHeight;
                G.DrawLine(TrackPen, DefinedRect.Left, DefinedRect.Top, DefinedRect.Right, DefinedRect.Top);
                TrackPen.Dispose();

            }
            else
            {
                TrackPen = new Pen(TrackDark);
                TrackPen.Width = TrackHeight;
                G.DrawLine(TrackPen, DefinedRect.Left - 1, DefinedRect.Top - 1, DefinedRect.Left - 1, DefinedRect.Bottom);
                TrackPen.Dispose();

                TrackPen = new Pen(TrackLightLight);
                TrackPen.Width = TrackHeight;
                G.DrawLine(TrackPen, DefinedRect.Left + 1, DefinedRect.Top + 1, DefinedRect.Left + 1, DefinedRect.Bottom + 1);
                TrackPen.Dispose();

                TrackPen = new Pen(TrackNormal);
                TrackPen.Width = TrackHeight;
                G.DrawLine(TrackPen, DefinedRect.Left, DefinedRect.Top, DefinedRect.Left, DefinedRect.Bottom);
                TrackPen.Dispose();

            }
        }

        /// <summary>
        /// Paints the slider as an arrow inside m_SliderRect using m_CurrentSliderColour: a filled
        /// pentagon, then light, dark and darkest one-pixel edges for a raised look. Horizontal
        /// sliders point down and vertical ones point right.
        /// </summary>
        private void DrawSlider(Graphics G)
        {
            Brush Br;
            PointF[] Pts;
            Pen P;

            Color SliderDark = ControlPaint.Dark(m_CurrentSliderColour);
            Color SliderBlack = ControlPaint.DarkDark(m_CurrentSliderColour);
            Color SliderNormal = m_CurrentSliderColour;
            Color SliderLight = ControlPaint.LightLight(m_CurrentSliderColour);

            float Width;
            float Height;
            float CentreX;
            float ArrowYDelta;

            if (TrackerOrientation == Orientation.Horizontal)
            {
                Width = m_SliderRect.Width;
                Height = m_SliderRect.Height;
                CentreX = m_SliderRect.Left + Width / 2;
                // The arrow's body is half the slider width wide and its point is a quarter of the
                // width tall. For a 16x16 slider ArrowYDelta is 4, so the body spans CentreX - 4
                // to CentreX + 4 and its sides run down to Top + 12 before meeting at the bottom
                // centre.
                ArrowYDelta = (Width / 2) / 2;

                Br = new SolidBrush(SliderNormal);
                Pts = new PointF[] {
        new PointF(CentreX - ArrowYDelta, m_SliderRect.Top),
        new PointF(CentreX + ArrowYDelta, m_SliderRect.Top),
        new PointF(CentreX + ArrowYDelta, m_SliderRect.Top + Height - ArrowYDelta),
        new PointF(CentreX ,m_SliderRect.Bottom),
        new PointF(CentreX - ArrowYDelta , m_SliderRect.Top + Height - ArrowYDelta)
      };
                G.FillPolygon(Br, Pts);
                Br.Dispose();

                P = new Pen(SliderLight);
                // A pen width of 0 makes GDI+ draw the thinnest possible line, one pixel wide,
                // whatever the transform.
                P.Width = 0;
                // The light edge runs along the top, down the left side and along the left
                // diagonal to the tip.
                Pts = new PointF[] {
        new PointF(CentreX + ArrowYDelta, m_SliderRect.Top),
        new PointF(CentreX - ArrowYDelta, m_SliderRect.Top),
        new PointF(CentreX - ArrowYDelta, m_SliderRect.Top + Height - ArrowYDelta),
        new PointF(CentreX ,m_SliderRect.Bottom)
      };
                G.DrawLines(P, Pts);
                P.Dispose();


                P = new Pen(SliderDark);
                P.Width = 0;
                Pts = new PointF[] {
        new PointF(CentreX + ArrowYDelta, m_SliderRect.Top + 1),
        new PointF(CentreX + ArrowYDelta, m_SliderRect.Top + Height - ArrowYDelta),
        new PointF(CentreX ,m_SliderRect.Bottom),
      };
                G.DrawLines(P, Pts);
                P.Dispose();


                // The darkest edge traces the right side and the right diagonal, over the dark
                // line just drawn, leaving that line visible only where it is offset.
                P = new Pen(SliderBlack);
                P.Width = 0;
                Pts = new PointF[] {
        new PointF(CentreX + ArrowYDelta, m_SliderRect.Top),
        new PointF(CentreX + ArrowYDelta, m_SliderRect.Top + Height - ArrowYDelta),
        new PointF(CentreX ,m_SliderRect.Bottom)
      };
                G.DrawLines(P, Pts);
                P.Dispose();
            }
            else
            {
                Width = m_SliderRect.Width;
                Height = m_SliderRect.Height;
                // CentreX is a Y coordinate here: the vertical centre of the sideways arrow, taken
                // from the rectangle's Top plus half its Width.
                CentreX = m_SliderRect.Top + Width / 2;
                ArrowYDelta = (Height / 2) / 2;

                Br = new SolidBrush(SliderNormal);
                Pts = new PointF[] {
        new PointF(m_SliderRect.Left,CentreX - ArrowYDelta),
        new PointF(m_SliderRect.Left,CentreX + ArrowYDelta),
        new PointF(m_SliderRect.Left + Width - ArrowYDelta,CentreX + ArrowYDelta),
        new PointF(m_SliderRect.Right,CentreX),
        new PointF(m_SliderRect.Left + Width - ArrowYDelta,CentreX - ArrowYDelta)
      };
                G.FillPolygon(Br, Pts);
                Br.Dispose();

                P = new Pen(SliderLight);
                P.Width = 0;
                Pts = new PointF[] {
        new PointF(m_SliderRect.Left,CentreX + ArrowYDelta),
        new PointF(m_SliderRect.Left,CentreX - ArrowYDelta),
        new PointF(m_SliderRect.Left + Width - ArrowYDelta,CentreX - ArrowYDelta),
        new PointF(m_SliderRect.Right ,CentreX)
      };
                G.DrawLines(P, Pts);
                P.Dispose();

                P = new Pen(SliderDark);
                P.Width = 0;
                Pts = new PointF[] {
        new PointF(m_SliderRect.Left + 1,CentreX + ArrowYDelta - 1),
        new PointF(m_SliderRect.Left + Width - ArrowYDelta - 1,CentreX + ArrowYDelta - 1),
        new PointF(m_SliderRect.Right - 1,CentreX)
      };
                G.DrawLines(P, Pts);
                P.Dispose();

                P = new Pen(SliderBlack);
                P.Width = 0;
                Pts = new PointF[] {
        new PointF(m_SliderRect.Left,CentreX + ArrowYDelta),
        new PointF(m_SliderRect.Left + Width - ArrowYDelta,CentreX + ArrowYDelta),
        new PointF(m_SliderRect.Right ,CentreX)
      };
                G.DrawLines(P, Pts);
                P.Dispose();

            }
        }

        /// <summary>
        /// Writes a label every TickFrequency values from Minimum, centred on the points DrawTicks
        /// uses so labels line up with ticks. Count may be fractional, so the loop stops at the
        /// last whole step, and when the span is not a multiple of TickFrequency, Maximum is added
        /// at the far end. For 0..10 with step 3, Count is 3.33 and labels 0, 3, 6 and 9 fall at 0,
        /// 0.3, 0.6 and 0.9 of the width, then 10 at the right edge.
        /// </summary>
        private void DrawTicksText(Graphics G, RectangleF DefinedRect)
        {
            string StrImage;
            StringFormat StrFormat = new StringFormat();
            StrFormat.FormatFlags = StringFormatFlags.NoWrap;
            StrFormat.LineAlignment = StringAlignment.Center;
            StrFormat.Alignment = StringAlignment.Center;
            StrFormat.Trimming = StringTrimming.EllipsisCharacter;
            Brush Br = new SolidBrush(ForeColor);

            // Equal limits leave nothing to label, so the format and brush are disposed before the
            // early return.
            if (Maximum == Minimum)
            {
                StrFormat.Dispose();
                Br.Dispose();
                return;
            }

            float Count = Convert.ToSingle((Maximum - Minimum)) / TickFrequency;
            float TickInterval;

            if (TrackerOrientation == Orientation.Horizontal)
            {
                TickInterval = DefinedRect.Width / Count;

                for (int I = 0; (I <= Count); I++)
                {
                    StrImage = Convert.ToString(Minimum + (TickFrequency * I), 10);
                    // Centred both ways on the point, so each number sits over its tick; the end
                    // labels can spread into the half-slider inset beside DefinedRect.
                    G.DrawString(StrImage, Font, Br, DefinedRect.Left + TickInterval * I, DefinedRect.Top + DefinedRect.Height / 2, StrFormat);
                }

                if ((Maximum - Minimum) % TickFrequency != 0)
                {
                    StrImage = Convert.ToString(Maximum, 10);
                    G.DrawString(StrImage, Font, Br, DefinedRect.Right, DefinedRect.Top + DefinedRect.Height / 2, StrFormat);
                }
            }
            else
            {
                TickInterval = DefinedRect.Height / Count;

                for (int I = 0; (I <= Count); I++)
                {
                    StrImage = Convert.ToString(Minimum + (TickFrequency * I), 10);
                    // Vertical labels count upward from DefinedRect.Bottom to match Minimum
                    // sitting at the bottom.
                    G.DrawString(StrImage, Font, Br, DefinedRect.Left + DefinedRect.Width / 2, DefinedRect.Bottom - TickInterval * I, StrFormat);
                }

                if ((Maximum - Minimum) % TickFrequency != 0)
                {
                    StrImage = Convert.ToString(Maximum, 10);
                    G.DrawString(StrImage, Font, Br, DefinedRect.Left + DefinedRect.Width / 2, DefinedRect.Top, StrFormat);
                }
            }
            StrFormat.Dispose();
            Br.Dispose();
        }

        /// <summary>
        /// Draws tick lines across DefinedRect at the same positions DrawTicksText uses, plus a
        /// closing tick at the far end when the span is not a multiple of TickFrequency.
        /// </summary>
        private void DrawTicks(Graphics G, RectangleF DefinedRect)
        {
            Pen P = new Pen(TickColour, 0);

            // Equal limits would make Count zero and TickInterval meaningless, so nothing is drawn
            // and the pen is disposed first.
            if (Maximum == Minimum)
            {
                P.Dispose();
                return;
            }

            float Count = Convert.ToSingle(Maximum - Minimum) / TickFrequency;
            float TickInterval;

            if (TrackerOrientation == Orientation.Horizontal)
            {
                TickInterval = DefinedRect.Width / Count;

                for (int I = 0; (I <= Count); I++)
                {
                    G.DrawLine(P, DefinedRect.Left + TickInterval * I, DefinedRect.Top, DefinedRect.Left + TickInterval * I, DefinedRect.Bottom);
                }

                if ((Maximum - Minimum) % TickFrequency != 0)
                {
                    G.DrawLine(P, DefinedRect.Right, DefinedRect.Top, DefinedRect.Right, DefinedRect.Bottom);
                }
            }
            else
            {
                TickInterval = DefinedRect.Height / Count;

                for (int I = 0; (I <= Count); I++)
                {
                    // Ticks are measured up from the bottom, because Minimum sits at the bottom in
                    // vertical mode.
                    G.DrawLine(P, DefinedRect.Left, DefinedRect.Bottom - TickInterval * I, DefinedRect.Right, DefinedRect.Bottom - TickInterval * I);
                }

                if ((Maximum - Minimum) % TickFrequency != 0)
                {
                    G.DrawLine(P, DefinedRect.Left, DefinedRect.Top, DefinedRect.Right, DefinedRect.Top);
                }
            }
            P.Dispose();

        }

    }
}
