using System;
using System.Windows.Forms;
using System.Drawing;

namespace CustomControls
{
    // 'Статичная' иконка
    // Основное отличие от AnimatedImage - пустой метод Reset
    class StaticImage : ActuatorControlImage
    {
        // Единственная иконка в классе
        public Image SingleImage { get; set; }
        // Координаты иконки на элементе управления
        public Point Location { get; set; }
        // Функция цвета фона
        public Func<Color> BackColorFunc{ get; set; }
        // Возвращает максимальный размер иконки
        public Size GetImageSize()
        {
            // Pads the box by 5 pixels each way, so a clear also wipes a small margin around the
            // icon; a 32x32 image clears 37x37.
            return new Size(SingleImage.Width + 5, SingleImage.Height + 5);
        }
        // Нет указателя - нет анимации
        public void Reset()
        {
            
        }
        // Отрисовывает иконку
        public void Draw(Graphics g)
        {
            // Static icons never change frame, so Reset has nothing to rewind and Draw always
            // shows the same image.
            g.DrawImage(SingleImage, Location);
        }
        // Очищает графический контекст в области иконок
        public void Clear(Graphics g)
        {
            // Reads the back colour at call time through the supplied function, so the fill
            // matches the control's current BackColor.
            Rectangle imageBound = new Rectangle(Location, GetImageSize());
            g.FillRectangle(new SolidBrush(BackColorFunc()), imageBound);
        }
    }
}
