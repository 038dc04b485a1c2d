/*
 * Draws an actuator indicator made of a fixed actuator picture, a direction or end-of-stroke icon,
 * an overload or balance error icon, and rows of position and status text. Nothing is laid out or
 * drawn until ActuatorOrientation is assigned. That setter is the only caller of Initialize, which
 * builds the icons, sets their positions and the control size, hooks the mouse and starts the
 * timer. Callers then pass in state through OnStatusChanged, OnPositionChanged, OnOverloaded and
 * OnBalanceError, and each redraws only its own region, directly through CreateGraphics. OnPaint
 * repaints the background and picture and then replays every region, while the timer re-runs the
 * status drawing to step the animations.
 */
using System;
using System.Windows.Forms;

using System.Drawing;

using GlobalUI;

namespace CustomControls
{
    public class ActuatorControl : Control
    {
        public enum Status
        {
            Unknown,
            MovingIn,
            MovingOut,
            EosIn,
            EosOut,
            PositionLost
        }
        // Текущий статус привода
        private Status status_;
        /// <summary>
        /// Maps each enum value to the bold text shown after "Status: ". A value outside the enum,
        /// such as a cast integer, throws ArgumentException during UpdateStatus.
        /// </summary>
        string GetStatusMessage(Status status)
        {
            switch (status)
            {
                case Status.Unknown: return "Idle";
                case Status.MovingIn: return "Direction in";
                case Status.MovingOut: return "Direction out";
                case Status.EosIn: return "EOS in";
                case Status.EosOut: return "EOS out";
                case Status.PositionLost: return "Position lost";
                default: throw new ArgumentException("Wrong status");
            }
        }

        /// <summary>
        /// The setter raises OnIsActiveChangedEvent on every assignment, even an unchanged one, and
        /// does not repaint, so the click handler calls Invalidate itself. While this is false, all
        /// three Update methods return at once, so the disabled texture painted by OnPaint stays
        /// visible.
        /// </summary>
        public bool IsActive
        {
            get => isActive;
            set 
            {
                isActive = value;
                OnIsActiveChangedEvent?.Invoke();
            }
        }

        public event Action OnIsActiveChangedEvent;

        // Размер шрифта
        private int fontSize_ = 0;
        /// <summary>
        /// The field's default of zero stands for 8 points. Assigning a size redraws both text rows
        /// with the new font, if the control is active and initialized.
        /// </summary>
        public int FontSize
        {
            get
            {
                if (fontSize_ == 0)
                    return 8;
                else
                    return fontSize_;
            }
            set
            {
                fontSize_ = value;
                UpdatePositionText();
                UpdateStatus();
            }
        }
        // Тип шрифта
        private string fontFamily_ = null;
        /// <summary>
        /// A null family falls back to Arial. As with FontSize, setting it redraws both text rows.
        /// </summary>
        public string FontFamily
        {
            get
            {
                if (fontFamily_ == null)
                    return "Arial";
                else
                    return fontFamily_;
            }
            set
            {
                fontFamily_ = value;
                UpdatePositionText();
                UpdateStatus();
            }
        }
        
        // Смещение изображения вдоль осей
        Point correction_ = new Point(0, 0);

        // Иконки для отрисовки
        StaticImage actuatorImage;

        ActuatorControlImage movingOutImage;
        ActuatorControlImage movingInImage;
        ActuatorControlImage eosInImage;
        ActuatorControlImage eosOutImage;
        ActuatorControlImage weightImage;
        ActuatorControlImage errorImage;
        // Координаты иконок
        private Point actuatorImagePosition;
        private Point eosStatusImagePosition;
        private Point errorIconImagePosition;
        private Point statusTextPosition;
        private Point actuatorPosTextPosition;

        // Текущий статус сообщения об обшибках
        bool overloaded_;
        bool balanceError_;

        // Текущая позиция привода, мм.
        int position_;

        /// <summary>
        /// Set only at the end of Initialize. Until then, OnPaint, the Update methods,
        /// OnStatusChanged and OnPositionChanged return without effect, so a status or position
        /// sent before ActuatorOrientation is set is dropped.
        /// </summary>
        private bool isInitialized_;

        bool isActive = true;

        private bool isBlinkingIconVisible = true;
        private Timer timer_;

        // Интервал таймера обновления
        const int TimerInterval_ = 800;

        // Настройки визуального формата
        private bool enablePositionInfo_;
        public bool EnablePositionInfo
        {
            get => enablePositionInfo_;
            set
            {
                if (enablePositionInfo_ == value)
                {
                    return;
                }

                enablePositionInfo_ = value;
                UpdatePositionText();
            }
        }

        private bool enableStatusInfo_;
        public bool EnableStatusInfo
        {
            get => enableStatusInfo_;
            set
            {
                if (enableStatusInfo_ == value)
                {
                    return;
                }

                enableStatusInfo_ = value;
                UpdateStatus();
            }
        }

        private Orientation orientation_;
        /// <summary>
        /// Any value other than Horizontal selects the vertical image set. Every assignment, even
        /// of the same value, re-runs Initialize, which rebuilds the icons and restarts the timer.
        /// </summary>
        public Orientation ActuatorOrientation
        {
            get => orientation_;
            set
            {
                orientation_ = value;
                Initialize();
            }
        }

        /// <summary>
        /// The backing fields start false, so these assignments get past the setters' equality
        /// checks. Their redraw calls still return early because the control is not initialized
        /// yet.
        /// </summary>
        public ActuatorControl()
        {      
            EnablePositionInfo = true;
            EnableStatusInfo = true;
        }

        private void Initialize()
        {
            // Формирование массива иконок в зависимости от управления
            actuatorImagePosition = new Point(10, 7);

            Func<Color> func = () => BackColor;

            // All icons share one BackColorFunc that reads BackColor at the moment an icon is
            // cleared, so a later BackColor change takes effect without rebuilding the icons.
            actuatorImage = new StaticImage() { SingleImage = (ActuatorOrientation == Orientation.Horizontal) ? ActuatorControlResources.actuator1 : ActuatorControlResources.actuator_v, Location = actuatorImagePosition, BackColorFunc = func };
            // StaticImage sizes include a 5-pixel margin. For a 40×30 actuator picture the size is
            // 45×35, so the shared spot for the direction and end-of-stroke icons is (10+45+10,
            // 7+5) = (65, 12).
            eosStatusImagePosition = new Point(actuatorImagePosition.X + actuatorImage.GetImageSize().Width + 10, actuatorImagePosition.Y + 5);

            movingOutImage = new AnimatedImage()
            {
                ImagesArray = (ActuatorOrientation == Orientation.Horizontal) ? new Bitmap[] {
                    ActuatorControlResources.direction_out,
                    ActuatorControlResources.direction_out1,
                } : new Bitmap[]
                {
                    ActuatorControlResources.direction_out_v,
                    ActuatorControlResources.direction_out1_v
                },
                Location = eosStatusImagePosition,
                BackColorFunc = func
            };

            movingInImage = new AnimatedImage()
            {
                ImagesArray = (ActuatorOrientation == Orientation.Horizontal) ? new Bitmap[] {
                    ActuatorControlResources.direction_in,
                    ActuatorControlResources.direction_in1,
                } : new Bitmap[]
                {
                    ActuatorControlResources.direction_in_v,
                    ActuatorControlResources.direction_in1_v
                },
                Location = eosStatusImagePosition,
                BackColorFunc = func
            };
            eosInImage = new StaticImage() { SingleImage = (ActuatorOrientation == Orientation.Horizontal) ? ActuatorControlResources.eos_in : ActuatorControlResources.eos_in_v, Location = eosStatusImagePosition, BackColorFunc = func };
            eosOutImage = new StaticImage() { SingleImage = (ActuatorOrientation == Orientation.Horizontal) ? ActuatorControlResources.eos_out : ActuatorControlResources.eos_out_v, Location = eosStatusImagePosition, BackColorFunc = func};

            // The error icons sit to the right of the end-of-stroke icon, 5 pixels beyond it in
            // the horizontal layout and 20 in the vertical one. With a 30-pixel-wide eos_in (35
            // with margin) at X 65, that gives X 105 or X 120.
            errorIconImagePosition = ActuatorOrientation != Orientation.Horizontal 
                ? new Point(eosStatusImagePosition.X + eosInImage.GetImageSize().Width + 20, actuatorImagePosition.Y + 3) 
                : new Point(eosStatusImagePosition.X + eosInImage.GetImageSize().Width + 5, actuatorImagePosition.Y + 3);

            weightImage = new StaticImage() { SingleImage = ActuatorControlResources.weight, Location = errorIconImagePosition, BackColorFunc = func };
            errorImage = new StaticImage() { SingleImage = ActuatorControlResources.error, Location = errorIconImagePosition, BackColorFunc = func };

            // Both text rows start below the actuator picture; with the 45×35 example the position
            // row is at Y 42 and the status row at Y 57. X 70 is where the bold value goes, after
            // a label drawn at X 10.
            actuatorPosTextPosition = new Point(70, actuatorImagePosition.Y + actuatorImage.GetImageSize().Height);
            statusTextPosition = new Point(70, actuatorPosTextPosition.Y + 15);
            
            // Обновление размеров элемента в трее
            Width = 170;
            Height = 100;

            // Собственные обработчики событий от мыши
            MouseClick -= ActuatorControl_MouseClick;
            // Removing the handlers before adding them keeps exactly one subscription when
            // Initialize runs again after another orientation change.
            MouseEnter -= ActuatorControl_MouseEnter;
            MouseLeave -= ActuatorControl_MouseLeave;
            MouseClick += ActuatorControl_MouseClick;
            MouseEnter += ActuatorControl_MouseEnter;
            MouseLeave += ActuatorControl_MouseLeave;

            // Any earlier timer is disposed before a new one is made, so repeated initialization
            // leaves only one timer ticking.
            timer_?.Dispose();
            timer_ = new Timer();
            timer_.Interval = TimerInterval_;

            timer_.Tick += timer_Tick;

            timer_.Start();

            isInitialized_ = true;
        }

        // Включение/выключение (блокировка)
        private void ActuatorControl_MouseClick(object obj, MouseEventArgs args)
        {
            // Each click toggles the lock. Invalidate then makes OnPaint either cover the control
            // with the disabled texture or redraw every region.
            IsActive = !IsActive;

            Invalidate();
        }

        // Цвет рамки элемента изменяется если на него навести мышкой
        private void ActuatorControl_MouseEnter(object obj, EventArgs args)
        {
            // Draws a 2-pixel hover frame directly, one pixel inside the client edge. MouseLeave
            // draws the same rectangle in BackColor to erase it.
            Graphics g = CreateGraphics();
            Color color = ControlConstants.ButtonMouseOverColor;
            Rectangle rect = new Rectangle(ClientRectangle.Location,
                new Size(ClientRectangle.Width-1, ClientRectangle.Height-1));
            g.DrawRectangle(new Pen(color, 2), rect);
        }

        private void ActuatorControl_MouseLeave(object obj, EventArgs args)
        {
            Graphics g = CreateGraphics();
            Color color = BackColor;
            Rectangle rect = new Rectangle(ClientRectangle.Location,
                new Size(ClientRectangle.Width - 1, ClientRectangle.Height - 1));
            g.DrawRectangle(new Pen(color, 2), rect);
        }

       
        /// <summary>
        /// Every 800 ms this redraws the status. In the MovingIn and MovingOut states each Draw
        /// shows the next frame, so the two frames alternate. In the Unknown state the status area
        /// is left as it is.
        /// </summary>
        private void timer_Tick(Object s, EventArgs e)
        {
            if (status_ != Status.Unknown)
                UpdateStatus();

            isBlinkingIconVisible = !isBlinkingIconVisible;
        }

        public void OnStatusChanged(Status status)
        {
            if (!isInitialized_)
                return;

            if (status_ == status)
                return;

            // Both animations restart from their first frame, so a new movement never begins in
            // the middle of a cycle.
            movingInImage.Reset();
            movingOutImage.Reset();

            // Captured before status_ is overwritten, because afterwards the old state can no
            // longer be checked. While the position is lost, UpdatePositionText leaves the row
            // blank.
            bool wasPositionLost = status_ == Status.PositionLost;
            status_ = status;

            // Leaving the lost state brings the position line back.
            if (wasPositionLost)
                UpdatePositionText();

            UpdateStatus();

            return;
        }

        /// <summary>
        /// A position equal to the current one is ignored; otherwise only the position row is
        /// redrawn.
        /// </summary>
        public void OnPositionChanged(int pos)
        {
            if (!isInitialized_)
                return;

            if (pos == position_)
                return;

            position_ = pos;

            UpdatePositionText();
        }

        /// <summary>
        /// The flag is stored even before initialization, so the first paint after Initialize shows
        /// it. Unchanged values are ignored.
        /// </summary>
        public void OnOverloaded(bool overloaded)
        {
            if (overloaded == overloaded_ )
                return;

            overloaded_ = overloaded;
           
            UpdateError();
        }

        public void OnBalanceError(bool balanceError)
        {
            if (balanceError == balanceError_)
                return;

            balanceError_ = balanceError;

            UpdateError();
        }

        // Обновление позиции
        private void UpdatePositionText()
        {
            if (!IsActive)
                return;

            if (!isInitialized_)
                return;

            using Graphics g = CreateGraphics();
            // The Graphics, the brush and both fonts are created on each call and disposed when
            // the method exits, through using declarations.
            using var backBrush = new SolidBrush(BackColor);
            using var font = new Font(FontFamily, FontSize);
            using var boldFont = new Font(FontFamily, FontSize, FontStyle.Bold);

            // Координаты начала выводимой строки
            var drawPoint = new Point(10, actuatorPosTextPosition.Y);

            // With position info off, the row is not touched, and UpdateStatus draws the status on
            // this row instead.
            if (!enablePositionInfo_)
                return;

            // A 150×15 background strip erases the previous label and value, so a shorter number
            // leaves no stale digits. In the PositionLost state this strip is all that is drawn.
            g.FillRectangle(backBrush, new Rectangle(drawPoint, new Size(150, 15)));

            // При потере позиции текст о положении привода не выводится
            if (status_ == Status.PositionLost)
                return;

            // Текст сообщения о положении привода
            g.DrawString("Position: ",
                font,
                Brushes.Black,
                drawPoint);

            g.DrawString(position_.ToString() + " mm",
                boldFont,
                Brushes.Black,
                actuatorPosTextPosition);
        }

        // Обновление значка состояния и статуса
        private void UpdateStatus()
        {
            if (!IsActive)
                return;

            if (!isInitialized_)
                return;

            using Graphics g = CreateGraphics();
            using var backBrush = new SolidBrush(BackColor);
            using var font = new Font(FontFamily, FontSize);
            using var boldFont = new Font(FontFamily, FontSize, FontStyle.Bold);
            // With the position row hidden, the status moves up into its place; in the example it
            // is drawn at Y 42 instead of Y 57.
            Point usedStatusTextPosition = enablePositionInfo_ ? statusTextPosition : actuatorPosTextPosition;
            Point textPosition = new Point(10, usedStatusTextPosition.Y);

            g.FillRectangle(backBrush, new Rectangle(textPosition, new Size(155, 15)));

            // Only the icon for the current state is redrawn, over a cleared area. For the moving
            // states, Draw also advances the frame.
            switch (status_)
            {
                case Status.MovingOut:
                    {
                        movingOutImage.Clear(g);
                        movingOutImage.Draw(g);
     
                        break;
                    }
                case Status.MovingIn:
                    {
                        movingInImage.Clear(g);
                        movingInImage.Draw(g);
                        break;
                    }
                case Status.EosIn:
                    {
                        eosInImage.Clear(g);
                        eosInImage.Draw(g);
                        break;
                    }
                case Status.EosOut:
                    {
                        eosOutImage.Clear(g);
                        eosOutImage.Draw(g);
                        break;
                    }
                // A lost position shows no icon and blanks the position row through
                // UpdatePositionText.
                case Status.PositionLost:
                    UpdatePositionText();
                    break;
                // Idle clears the shared icon spot, using the moving-out image bounds.
                case Status.Unknown:
                    {
                        movingOutImage.Clear(g);
                        break;
                    }
            }
            
            // Icons are drawn even when the status text is turned off; only the text is skipped.
            if (!enableStatusInfo_)
            {
                return;
            }

            // Текст сообщения о состоянии привода
            g.DrawString("Status: ",
                font,
                Brushes.Black,
                textPosition);

            g.DrawString(GetStatusMessage(status_),
                boldFont,
                Brushes.Black,
                usedStatusTextPosition);
        }

        // Вывод иконок статуса об ошибке
        private void UpdateError()
        {
            if (!IsActive)
                return;

            if (!isInitialized_)
                return;

            Graphics g = CreateGraphics();
            // Overload takes priority: when both flags are set, only the weight icon is drawn. The
            // spot is cleared only when neither flag is set.
            if (overloaded_)
            {
                weightImage.Draw(g);
            }
            else if(balanceError_)
            {
                errorImage.Draw(g);
            }
            else
            {
                weightImage.Clear(g);
                errorImage.Clear(g);
            }
        }

        private void UpdateView()
        {
            UpdateError();
            UpdatePositionText();
            UpdateStatus();
        }

        /// <summary>
        /// The background and actuator picture are painted with the paint event's Graphics. The
        /// remaining regions are drawn by UpdateView through separate graphics.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!isInitialized_)
                return;
            
            Graphics g = e.Graphics;
            // Фоновый цвет находится в родительском контейнере
            g.FillRectangle(new SolidBrush(BackColor),
                ClientRectangle);

            g.DrawImage(actuatorImage.SingleImage, actuatorImagePosition);

            if (!IsActive)
            {
                // Нарисовать закрытый для текстур прямоугольник
                TextureBrush brush = new TextureBrush(ActuatorControlResources.disabled_texture);
                g.FillRectangle(brush, ClientRectangle);
            }
            // Обновление всех внутренних полей устройства
            else
            {
                // Redraws the error, position and status regions in that order, since the
                // background fill above has wiped them.
                UpdateView();
            }
        }

        /// <summary>
        /// The timer is stopped and released before the base control is disposed, so its ticks stop
        /// drawing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (timer_ != null)
            {
                timer_.Stop();
                timer_.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
