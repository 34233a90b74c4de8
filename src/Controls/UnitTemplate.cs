/*
 * Builds a list row for a unit: a colored RelativeLayout that holds an icon, a status dot, four
 * text labels and two edge shadows, each bound to a property of the Unit in the cell's binding
 * context. Every position comes from a base height h. The top band of height h holds the icon and
 * three labels, and the geo label fills whatever row height remains below that band. The shadows
 * appear only while the unit's IsShadowsVisible is true.
 */
using System.Resources;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using Xamarin.Forms;

namespace AlsaRex.Controls {
    /// <summary>
    /// Шаблон юнита для листа юнитов
    /// </summary>
    public class UnitTemplate : ViewCell{
        /// <summary>
        /// Создает шаблон для юнита
        /// </summary>
        /// <param name="isSingleUnit">Юнит отображается в одиночном пользовательском пространстве</param>
        public UnitTemplate(bool isSingleUnit = false){
            var canvas = new RelativeLayout {
                BackgroundColor = Design.UnitBack
            }; //подложка для нормального размещения элементов
            // Base band height is 2 DH for a single unit and 1.5 DH otherwise, so DH = 40 gives 80
            // or 60.
            var h = isSingleUnit ? Design.DH*2 : Design.DH*1.5;
            // In list mode the row adds 0.75 DH below the band for the geo label, so 60 + 30 = 90.
            // In single mode Height equals h, which leaves the geo label a height of zero.
            Height = isSingleUnit ? h : h + Design.DH*0.75;

            var shadowUp = new Image {
                Aspect = Aspect.Fill,
                Source = "shadowUp",
                IsVisible = false
            };
            var shadowDown = new Image {
                Aspect = Aspect.Fill,
                Source = "shadowDown",
                IsVisible = false
            };
            // Both shadows start hidden and then follow the unit's IsShadowsVisible flag.
            shadowUp.SetBinding<Unit>(VisualElement.IsVisibleProperty, u => u.IsShadowsVisible);
            shadowDown.SetBinding<Unit>(VisualElement.IsVisibleProperty, u => u.IsShadowsVisible);
            var icon = new Image {
                Aspect = Aspect.AspectFit
            };
            icon.SetBinding<Unit>(Image.SourceProperty, u => u.IconTitle);
            var name = new ExtendedLabel {
                TextColor = Design.White,
                HorizontalTextAlignment = TextAlignment.Start
            };
            name.SetBinding<Unit>(Label.TextProperty, u => u.UnitTitle);
            
            var date = new ExtendedLabel {
                TextColor = Design.White,
                HorizontalTextAlignment = TextAlignment.Start
            };
            date.SetBinding<Unit>(Label.TextProperty, u => u.LastPositionDateShort);
            
            var balance = new ExtendedLabel {
                TextColor = Design.White,
                HorizontalTextAlignment = TextAlignment.End
            };
            balance.SetBinding<Unit>(Label.TextProperty, u => u.BalanceShort);
            
            var geo = new ExtendedLabel {
                TextColor = Design.White,
                HorizontalTextAlignment = TextAlignment.Start
            };
            geo.SetBinding<Unit>(Label.TextProperty, u => u.LastPos.GeoTitleShort);
            
            var uStatus = new ViewNStatus();
            uStatus.SetBinding<Unit>(ViewNStatus.DotColorProperty, u => u.StatusColor);

            // The top shadow is a full-width strip DPshadow tall at y = 0. The bottom one is
            // anchored at the parent height minus DPshadow.
            canvas.Children.Add(shadowUp, Constraint.RelativeToParent(p => 0)
                                    , Constraint.RelativeToParent(p => 0)
                                    , Constraint.RelativeToParent(p => p.Width)
                                    , Constraint.RelativeToParent(p => Design.DPshadow));
            canvas.Children.Add(shadowDown, Constraint.RelativeToParent(p => 0)
                , Constraint.RelativeToParent(p => p.Height - Design.DPshadow)
                , Constraint.RelativeToParent(p => p.Width)
                , Constraint.RelativeToParent(p => Design.DPshadow));
            // The icon is a square of side h - 2 DP, inset DP from the top-left corner, so it
            // fills the band with a DP margin all round.
            canvas.Children.Add(icon, Constraint.RelativeToParent(p => Design.DP)
                , Constraint.RelativeToParent(p => Design.DP)
                , Constraint.RelativeToParent(p => h - 2*Design.DP)
                , Constraint.RelativeToParent(p => h - 2*Design.DP));
            // The dot is a square one fifth of the icon's height, offset by 0.8 of that height.
            // Both coordinates start from the icon's X, which equals its Y here because both are
            // DP, so the dot ends flush with the icon's lower-right corner.
            canvas.Children.Add(uStatus, Constraint.RelativeToView(icon, (p, v) => v.X + v.Height*0.8)
                , Constraint.RelativeToView(icon, (p, v) => v.X + v.Height * 0.8)
                , Constraint.RelativeToView(icon, (p, v) => v.Height * 0.2)
                , Constraint.RelativeToView(icon, (p, v) => v.Height * 0.2));

            // The text column starts at h + 2 DP, just right of the icon. Its width of p.Width -
            // (h + 3 DP) leaves a DP margin on the right. The name takes the upper half of the
            // band.
            canvas.Children.Add(name, Constraint.RelativeToParent(p => h + 2 * Design.DP)
                , Constraint.RelativeToParent(p => 0)
                , Constraint.RelativeToParent(p => p.Width - (h + 3 * Design.DP))
                , Constraint.RelativeToParent(p => h/2));
            // Date and balance share the same lower-half rectangle, so the date aligns left and
            // the balance aligns right on one line.
            canvas.Children.Add(date, Constraint.RelativeToParent(p => h + 2*Design.DP)
                , Constraint.RelativeToParent(p => h/2)
                , Constraint.RelativeToParent(p => p.Width - (h + 3 * Design.DP))
                , Constraint.RelativeToParent(p => h/2));
            canvas.Children.Add(balance, Constraint.RelativeToParent(p => h + 2 * Design.DP)
                , Constraint.RelativeToParent(p =>  h/2)
                , Constraint.RelativeToParent(p => p.Width - (h + 3 * Design.DP))
                , Constraint.RelativeToParent(p => h/2));
            // Below the band, the geo label spans the full width minus DP margins.
            canvas.Children.Add(geo, Constraint.RelativeToParent(p => Design.DP),
                Constraint.RelativeToParent(p => h),
                Constraint.RelativeToParent(p => p.Width - 2 * Design.DP),
                Constraint.RelativeToParent(p => p.Height - h));

            // ReSharper disable once VirtualMemberCallInContructor
            View = canvas;
        }
    }
}
