/*
 * Shows one Image element inside a template that is only a ContentPresenter, so no standard button
 * look is drawn around it. Image and HoverImage share one change callback, and mouse enter and
 * leave rerun the same update, so the shown source follows whichever of the two properties or the
 * mouse state changed last.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Indigo.Quibbler.Controls
{
    /// <summary>
    /// A button that shows only an image, and HoverImage, when it is set, while the mouse is over
    /// it.
    /// </summary>
    public class ImageButton : Button
    {
        private Image _image = new Image();

        public ImageButton()
        {
            // With a bare ContentPresenter as the whole visual tree, the button has no border,
            // background or focus look, only its content.
            ControlTemplate template = new ControlTemplate(typeof(ImageButton));
            template.VisualTree = new FrameworkElementFactory(typeof(ContentPresenter));
            Template = template;
            Content = _image;
        }

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public ImageSource HoverImage
        {
            get { return (ImageSource)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            _UpdateImage();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            _UpdateImage();
        }

        private static void OnImageChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ImageButton)._UpdateImage();
        }

        private void _UpdateImage()
        {
            // A null HoverImage falls back to Image, so hovering changes nothing until a hover
            // image is set.
            _image.Source = (IsMouseOver && HoverImage != null) ? HoverImage : Image;
        }

        /// <summary>
        /// Both properties default to null and call OnImageChanged, so setting either one updates
        /// the shown image at once.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageButton),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnImageChanged)));

        public static readonly DependencyProperty HoverImageProperty =
            DependencyProperty.Register("HoverImage", typeof(ImageSource), typeof(ImageButton),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnImageChanged)));
    }
}
