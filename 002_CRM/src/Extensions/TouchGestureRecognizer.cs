/*
 * A gesture recognizer element whose TouchDown and TouchUp callbacks are public Action fields that
 * callers assign.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Point = Xamarin.Forms.Point;

namespace CRM.Extensions
{
    public class TouchGestureRecognizer : Element, IGestureRecognizer, INotifyPropertyChanged
    {
        public Action TouchDown;
        public Action TouchUp;
    }
}
