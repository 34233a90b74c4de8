/*
 * Two tappable image buttons for NControl views. Each shrinks its image to 80% over 65 ms when a
 * touch begins, restores it when the touch ends or is cancelled, and runs a command only on touch
 * end. ViewCircleButtonLite shows one fixed image and runs its plain Command with a null
 * parameter. ViewCircleButton stacks an "on" image, an "off" image and an optional overlay image,
 * and lets the IsSelected flag choose which one is visible. Its command and parameter are bindable
 * properties.
 */
using Xamarin.Forms;
using NControl.Abstractions;
using System.Collections.Generic;
using System.Windows.Input;

namespace AlsaRex.Controls
{
    /// <summary>
    /// Single-image button whose Command runs with a null parameter and no CanExecute check.
    /// </summary>
    public class ViewCircleButtonLite : NControlView
    {
        public readonly Image ImIcon;

        public ViewCircleButtonLite (string imName, int rotation = 0)
        {
            // The rotation argument turns the icon in degrees, and the image is letterboxed to fit
            // the view.
            ImIcon = new Image {
                Aspect = Aspect.AspectFit,
                Source = imName,
                Rotation = rotation
            };

            var relation = new RelativeLayout();
            // The icon fills the whole parent, so the view's size sets the tap target and the
            // image bounds.
            relation.Children.Add(ImIcon,
                                  Constraint.RelativeToParent((p) => 0),
                                  Constraint.RelativeToParent((p) => 0),
                                  Constraint.RelativeToParent((p) => p.Width),
                                  Constraint.RelativeToParent((p) => p.Height));
            Content = relation;
        }

        public System.Windows.Input.ICommand Command { get; set; }

        /// <summary>
        /// Returning true reports the touch as handled, so later touch events reach this view.
        /// </summary>
        public override bool TouchesBegan(IEnumerable<NGraphics.Point> points)
        {
            base.TouchesBegan(points);
            ImIcon.ScaleTo(0.8, 65, Easing.CubicInOut);
            return true;
        }

        public override bool TouchesCancelled(IEnumerable<NGraphics.Point> points)
        {
            base.TouchesCancelled(points);
            ImIcon.ScaleTo(1f, 65, Easing.CubicInOut);
            return true;
        }

        /// <summary>
        /// The scale is restored before the command runs, so the command does not wait on the
        /// animation.
        /// </summary>
        public override bool TouchesEnded(IEnumerable<NGraphics.Point> points)
        {
            base.TouchesEnded(points);
            ImIcon.ScaleTo(1f, 65, Easing.CubicInOut);
            Command?.Execute(null);
            return true;
        }
    }

    public class ViewCircleButton : NControlView
    {

        /// <summary>
        /// Both image sources come from the base name in the constructor: "mode" loads "mode_on"
        /// and "mode_off".
        /// </summary>
        readonly Image _imOn;
        readonly Image _imOff;
        /// <summary>
        /// This overlay is added last to the layout, so it draws above both state images when it is
        /// visible.
        /// </summary>
        readonly Image _imExtra;
        bool _isSelected;

        /// <summary>
        /// The sourse argument is the overlay image source and defaults to an empty string.
        /// </summary>
        public ViewCircleButton (string imName, string sourse = "")
        {
            _imOn = new Image {
                Aspect = Aspect.AspectFit,
                Source = imName + "_on"
            };
            _imOff = new Image {
                Aspect = Aspect.AspectFit,
                Source = imName + "_off"
            };
            _imExtra = new Image {
                Aspect = Aspect.AspectFit,
                Source = sourse
            };
            var relation = new RelativeLayout();
            relation.Children.Add(_imOn,
                                  Constraint.RelativeToParent((p) => 0),
                                  Constraint.RelativeToParent((p) => 0),
                                  Constraint.RelativeToParent((p) => p.Width - 0),
                                  Constraint.RelativeToParent((p) => p.Height - 0));
            relation.Children.Add(_imOff,
                                  Constraint.RelativeToParent((p) => 0),
                                  Constraint.RelativeToParent((p) => 0),
                                  Constraint.RelativeToParent((p) => p.Width - 0),
                                  Constraint.RelativeToParent((p) => p.Height - 0));
            relation.Children.Add(_imExtra,
                                  Constraint.RelativeToParent((p) => 0),
                                  Constraint.RelativeToParent((p) => 0),
                                  Constraint.RelativeToParent((p) => p.Width - 0),
                                  Constraint.RelativeToParent((p) => p.Height - 0));
            // This runs after all images exist because the setter touches each of them, and it
            // leaves the overlay hidden at start.
            IsSelected = false;
            Content = relation;
        }

        /// <summary>
        /// Every IsSelected assignment hides the overlay again, so call this after changing the
        /// selection.
        /// </summary>
        public void SetExtraImageVisible() {
            _imExtra.IsVisible = true;
        }

        /// <summary>
        /// Exactly one of the on and off images is visible: true shows the "_on" image and false
        /// shows the "_off" image.
        /// </summary>
        public bool IsSelected {
            get {
                return _isSelected;
            }
            set {
                _isSelected = value;
                _imExtra.IsVisible = false;
                _imOn.IsVisible = value;
                _imOff.IsVisible = !value;
            }
        }

        /// <summary>
        /// The change callback copies each bound value into Command, so a binding and a direct set
        /// both go through the same BindableProperty.
        /// </summary>
        public static BindableProperty CommandProperty = BindableProperty.Create("CommandProperty", typeof(ICommand), typeof(ViewCircleButton), null, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate((view, oldV, newV) => {
            ((ViewCircleButton)view).Command = (ICommand)newV;
        }), null, null, null);

        public ICommand Command {
            get {
                return (ICommand)GetValue(CommandProperty);
            }
            set {
                SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// Same pattern as CommandProperty, holding the value passed to CanExecute and Execute.
        /// </summary>
        public static BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameterProperty", typeof(object), typeof(ViewCircleButton), null, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate((view, oldV, newV) => {
            ((ViewCircleButton)view).CommandParameter = newV;
        }), null, null, null);

        public object CommandParameter {
            get {
                return GetValue(CommandParameterProperty);
            }
            set {
                SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Only the on and off images shrink, and the overlay keeps its scale.
        /// </summary>
        public override bool TouchesBegan(IEnumerable<NGraphics.Point> points)
        {
            base.TouchesBegan(points);
            _imOn.ScaleTo(0.8, 65, Easing.CubicInOut);
            _imOff.ScaleTo(0.8, 65, Easing.CubicInOut);
            return true;
        }

        public override bool TouchesCancelled(IEnumerable<NGraphics.Point> points)
        {
            base.TouchesCancelled(points);
            _imOn.ScaleTo(1f, 65, Easing.CubicInOut);
            _imOff.ScaleTo(1f, 65, Easing.CubicInOut);
            return true;
        }

        public override bool TouchesEnded(IEnumerable<NGraphics.Point> points)
        {
            base.TouchesEnded(points);
            _imOn.ScaleTo(1f, 65, Easing.CubicInOut);
            _imOff.ScaleTo(1f, 65, Easing.CubicInOut);
            // Both CanExecute and Execute receive CommandParameter, or the button itself when none
            // is set. The command runs only when CanExecute returns true.
            if (Command != null && Command.CanExecute(CommandParameter ?? this)) {
                Command.Execute(CommandParameter ?? this);
            }
            return true;
        }
    }
}
