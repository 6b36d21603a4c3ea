/*
 * Wraps an Image template part in a control that reports through INotifyPropertyChanged whether
 * its picture has loaded. OnApplyTemplate hooks the part's opened and failed events and checks
 * whether an already set bitmap has pixels. Either event later flips IsLoaded on the dispatcher.
 * SetIsLoaded keeps ImageVisibility in step with IsLoaded and raises change notifications for
 * both, so templates can bind to them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obvovia.Phone.FileExplorer
{
    public class MyImage : Control, INotifyPropertyChanged
    {
        public MyImage()
        {
            this.DefaultStyleKey = typeof(MyImage);
            
            // Starts hidden until the template or an image event reports a load.
            this.IsLoaded = false;
            this.ImageVisibility = Visibility.Collapsed;
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(MyImage), new PropertyMetadata(null));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Uniform until set, as an Image's own Stretch.
        /// </summary>
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(MyImage), new PropertyMetadata(Stretch.Uniform));

        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            // The template must contain an Image named Image; the event subscriptions below are
            // made on it directly.
            var image = GetTemplateChild("Image") as Image;
            image.ImageOpened += new EventHandler<RoutedEventArgs>(OnImageOpened);
            image.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(OnImageFailed);

            if (image.Source is BitmapImage)
            {
                // A nonzero PixelWidth means the bitmap is already decoded, so it is marked loaded
                // without waiting for ImageOpened.
                this.SetIsLoaded(((image.Source as BitmapImage).PixelWidth != 0));
            }

            base.OnApplyTemplate();
        }
            
        private void OnImageOpened(object sender, RoutedEventArgs e)
        {
            // The IsLoaded check skips repeat updates once loaded; the change is queued on the
            // dispatcher rather than applied inside the event.
            if (!this.IsLoaded)
            {
                this.Dispatcher.BeginInvoke(() =>
                    {
                        this.SetIsLoaded(true);
                    });
            }
        }

        public bool IsLoaded { get; private set; }

        public Visibility ImageVisibility { get; set; }

        private void SetIsLoaded(bool isLoaded)
        {
            this.IsLoaded = isLoaded;
            this.ImageVisibility = isLoaded ? Visibility.Visible : Visibility.Collapsed;

            this.RaisePropertyChanged("IsLoaded");
            this.RaisePropertyChanged("ImageVisibility");
        }

        private void OnImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // A failure also sets IsLoaded to true, so ImageVisibility becomes Visible just as for
            // a successful open.
            if (!this.IsLoaded)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.SetIsLoaded(true);
                });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
