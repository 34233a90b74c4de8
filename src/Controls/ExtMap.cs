/*
 * Google map that raises SetZoomInOut and SetLocation when ZoomInOut or Location is called,
 * leaving the actual work to subscribers. Location also records the flag in LocationEnabled.
 */
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
	public class ExtMap : Map
	{
		public bool LocationEnabled;

		public ExtMap(MapSpan span) : base(span)
		{
			LocationEnabled = false;
		}

		public delegate void OnZoomInOut(bool zoomIn);
		public event OnZoomInOut SetZoomInOut;

		public void ZoomInOut(bool zoomIn)
		{
			SetZoomInOut?.Invoke(zoomIn);
		}

		public delegate void OnLocationSet(bool enable);
		public event OnLocationSet SetLocation;

		public void Location(bool enable)
		{
			LocationEnabled = enable;
			SetLocation?.Invoke(enable);
		}

		Position _currPhonePos;
		public Position CurrPhonePos
		{
			get{ return _currPhonePos; }
			set
			{ 
				_currPhonePos = value;
				// Setting a position turns off InTracking on ProgramData.PMap.vMap, then animates
				// the map to a 1 km radius around the new position.
				ProgramData.PMap.vMap.InTracking = false;

				MoveToRegion( MapSpan.FromCenterAndRadius(_currPhonePos,  Distance.FromKilometers(1)), true);
			}
		}

	}
}
