using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;

namespace CustomControls
{
    // Класс обертка вокруг массива Image, содержит указатель на следующий элемент для анимации
    class AnimatedImage : ActuatorControlImage
    {
        // Индекс текущей иконки
        int currentImageIndex;
        // Массив иконок
        public Image[] ImagesArray { get; set; }
        // Координаты иконок на элементе управления
        public Point Location { get; set; }
        // Функция цвета фона
        public Func<Color> BackColorFunc { get; set; }

        // Возвращает текущее изображение и задает новый указатель на следующее
        private Image GetImage()
        {
            // Returns the frame at the current index and then advances it, wrapping to 0 past the
            // last frame; with two frames each call alternates between them. An empty array throws
            // here.
            Image image = ImagesArray[currentImageIndex];
            currentImageIndex++;
            if (currentImageIndex >= ImagesArray.Length)
            {
                currentImageIndex = 0;
            }
            return image;
        }
        // Возвращает максимальный размер для набора иконок анимированной иконки
        public Size GetImageSize()
        {
            var imagesArray = ImagesArray;
            // The clear area must cover the largest frame so no part of a bigger frame is left
            // behind; Max throws if the array is empty.
            int width = imagesArray.Select(img => img.Width).Max();
            int height = imagesArray.Select(img => img.Height).Max();
            return new Size(width, height);
        }
        // Сбрасывает указатель на первый элемент анимированной иконки
        public void Reset()
        {
            currentImageIndex = 0;
        }
        // Отрисовывает иконку из массива иконок на графическом контексте g
        public void Draw(Graphics g)
        {
            g.DrawImage(GetImage(), Location);
        }
        // Очищает графический контекст в области иконок анимации
        public void Clear(Graphics g)
        {
            // Clears the box of the largest frame at Location using the current back colour, read
            // through the function on every call so colour changes apply.
            Rectangle imageBound = new Rectangle(Location, GetImageSize());
            g.FillRectangle(new SolidBrush(BackColorFunc()), imageBound);
        }
    }
}
