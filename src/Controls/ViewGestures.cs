/*
 * A RelativeLayout that passes directions given to SwipeInvoke on to Swiped subscribers while
 * IsActive is true. It starts out active, with IsHidden set.
 */
using Xamarin.Forms;

namespace AlsaRex.Controls
{
    public class ViewGestures : RelativeLayout
    {
        //Эвент
        public event OnSwipe Swiped;
        public delegate void OnSwipe(SwipeDirections d);

        //Активен ли свайп
        private bool _isActive;

        //Конструктор
        public ViewGestures()
        {
            _isActive = true;
            IsHidden = true;
        }

        //Вызов
        public void SwipeInvoke(SwipeDirections d)
        {
            // Nothing is raised while the control is inactive or has no subscribers.
            if (_isActive && Swiped != null) Swiped(d);
        }

        //Проверка на свойство
        public bool IsActive
        {
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                }
            }
            get
            {
                return _isActive;
            }
        }

        public bool IsHidden { get; set; }
    }
}
