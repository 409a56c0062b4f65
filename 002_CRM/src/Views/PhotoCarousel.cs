using System;
using System.Collections.Generic;
using CRM.Models;
using Xamarin.Forms;

namespace CRM.Views
{
    /// <summary>
    /// Shows one photo of a list at a time, with its name and place in the list; the arrows or a
    /// swipe move to the previous or the next photo.
    /// </summary>
    public class PhotoCarousel : ContentView
    {
        List<ImageViewModel> photos = new List<ImageViewModel>();
        int position;

        readonly Image photo = new Image { Aspect = Aspect.AspectFit };
        readonly Label caption = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
        readonly Button previous = new Button { Text = "<", BackgroundColor = Color.Transparent };
        readonly Button next = new Button { Text = ">", BackgroundColor = Color.Transparent };

        public PhotoCarousel()
        {
            previous.Clicked += (s, e) => Show(position - 1);
            next.Clicked += (s, e) => Show(position + 1);
            var swipeLeft = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            // Swiping left moves forward, as the > button does; swiping right moves back.
            swipeLeft.Swiped += (s, e) => Show(position + 1);
            var swipeRight = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipeRight.Swiped += (s, e) => Show(position - 1);
            photo.GestureRecognizers.Add(swipeLeft);
            photo.GestureRecognizers.Add(swipeRight);

            var grid = new Grid { RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The photo spans all three columns of the top row; the arrows and caption share the
            // bottom row.
            grid.Children.Add(photo, 0, 3, 0, 1);
            grid.Children.Add(previous, 0, 1);
            grid.Children.Add(caption, 1, 1);
            grid.Children.Add(next, 2, 1);
            Content = grid;
        }

        /// <summary>
        /// Shows these photos, starting at the one at index.
        /// </summary>
        public void LoadPhotos(List<ImageViewModel> photos, int index)
        {
            // A null list shows an empty carousel. The list is kept by reference, so later changes
            // show on the next move.
            this.photos = photos ?? new List<ImageViewModel>();
            Show(index);
        }

        void Show(int index)
        {
            // Clamps into range: with 5 photos, 7 gives 4 and -1 gives 0. With no photos, position
            // is 0 but nothing is shown.
            position = Math.Max(0, Math.Min(index, photos.Count - 1));
            var current = photos.Count > 0 ? photos[position] : null;
            photo.Source = current?.ImageUrl;
            // The count is 1-based: position 2 of 5 shows "(3/5)". An empty list leaves a blank
            // caption and both arrows disabled.
            caption.Text = current == null ? "" : $"{current.ImageName} ({position + 1}/{photos.Count})";
            previous.IsEnabled = position > 0;
            next.IsEnabled = position < photos.Count - 1;
        }
    }
}
