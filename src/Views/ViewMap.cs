/*
 * Shows vehicle units on a Google map in one of three modes: every unit, one selected unit with
 * its live track, or a loaded history track. GetData polls the server for each unit's latest
 * position and hands changed units to UpdateSinglePin, which redraws that unit's pin, its track
 * and its accuracy circle. LoadHistory fetches a time range, and ShowHistory draws it as a plain
 * or speed-coloured polyline with start, finish and event pins. Pin tags keep the two kinds apart:
 * unit pins carry the unit id (above 0), and history pins carry 0 or a negative value, so the
 * history can be cleared without touching unit pins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AlsaRex.Controls;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using AlsaRex.Resx;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using BitmapDescriptorFactory = Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory;
using MapType = Xamarin.Forms.GoogleMaps.MapType;
using Pin = Xamarin.Forms.GoogleMaps.Pin;
using Polyline = Xamarin.Forms.GoogleMaps.Polyline;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace AlsaRex.Views
{
	public class ViewMap : RelativeLayout
	{
		public static uint AnimTime = 150;
		/// <summary>
		/// When true and the mode is SingleUnit, each pin update recentres the map on the selected
		/// unit; the tracking button toggles it.
		/// </summary>
		public bool InTracking = true;
		public MapModes Mode;

		private readonly ExtMap _googleMap;
		private readonly ViewCircleButtonLite _bZoomIn;
		private readonly ViewCircleButtonLite _bZoomOut;
		private readonly ViewCircleButtonLite _bTraffic;
		private readonly ViewCircleButtonLite _bSatellite;
		private readonly ViewCircleButtonLite _bSingleUnit;
		private readonly ViewCircleButtonLite _bMultyUnit;
		private readonly ViewCircleButtonLite _bPhone;

		private readonly ViewCircleButton _bTracking;
		private readonly ViewSpeedLegend _legend;

		/// <summary>
		/// Side button size is the bar height less two DP; with ButtonBarHeight 50 and DP 10 this
		/// is 30, and _bOffset is 20.
		/// </summary>
		private readonly double _bSize = PageMap.ButtonBarHeight - Design.DP * 2;
		private readonly double _bOffset = Design.DP * 2;
		public bool IsActiveMode = true;
		private readonly List<ViewCircleButtonLite> _buttons;

		/// <summary>
		/// True while the bottom row of buttons sits low and scaled to 0; HideButtons changes it,
		/// and the layout constraints read it.
		/// </summary>
		public bool ButtonsHide = true;

		/// <summary>
		/// Guards GetData against overlapping server polls; see the comment inside GetData.
		/// </summary>
		private bool _inAction = false;
		private float _strokeWidth = 6;

		private DateTime lastSendOn;

		public ViewMap(MapModes mode, MapSpan defaultSpan)
		{
			Mode = mode;

			_legend = new ViewSpeedLegend {IsVisible = false};

			_googleMap = new ExtMap(defaultSpan);
			_googleMap.MapClicked += (s, e) => { };
			_googleMap.PinClicked += _googleMap_PinClicked;

			_buttons = new List<ViewCircleButtonLite>();

			// Starts selected because InTracking starts true; turning tracking back on redraws the
			// selected unit with newUnit set, which forces a recentre.
			_bTracking = new ViewCircleButton("track", "")
			{
				IsSelected = InTracking,
				Command = new Command(obj =>
				{
					InTracking = !InTracking;
					_bTracking.IsSelected = InTracking;
					if (InTracking)
						UpdateSinglePin(null, true);
				})
			};
			_bTraffic = new ViewCircleButtonLite("road", 0)
			{
				Scale = 0,
				Command = new Command(() => { _googleMap.IsTrafficEnabled = !_googleMap.IsTrafficEnabled; })
			};
			// Cycles Street to Satellite to Hybrid and back to Street; any other map type also
			// returns to Street.
			_bSatellite = new ViewCircleButtonLite("satellite", 0)
			{
				Scale = 0,
				Command = new Command(() =>
				{
					if (_googleMap.MapType == MapType.Street)
						_googleMap.MapType = MapType.Satellite;
					else if (_googleMap.MapType == MapType.Satellite)
						_googleMap.MapType = MapType.Hybrid;
					else
						_googleMap.MapType = MapType.Street;
				})
			};
			_bSingleUnit = new ViewCircleButtonLite("point", 0)
			{
				Scale = 0,
				Command = new Command(() =>
				{
					// Device location is switched off before a unit mode is chosen, so the phone's
					// own position no longer competes with the unit pins.
					if (_googleMap.LocationEnabled)
						_googleMap.Location(false);
					UpdateMap(MapModes.SingleUnit);
				})
			};
			_bMultyUnit = new ViewCircleButtonLite("points", 0)
			{
				Scale = 0,
				Command = new Command(() =>
				{
					if (_googleMap.LocationEnabled)
						_googleMap.Location(false);
					UpdateMap(MapModes.MultiUnits);
				})
			};
			// Sets the mode to SingleUnit without calling UpdateMap, then shows the phone's
			// location only if the permission check passes.
			_bPhone = new ViewCircleButtonLite("phone", 0)
			{
				Scale = 0,
				Command = new Command(() =>
				{
					Mode = MapModes.SingleUnit;
					if (DependencyService.Get<ISqLite>().HasPermission())
						_googleMap.Location(true);
				})
			};

			// The order of adding sets the left-to-right slot order in the bottom row, from
			// satellite through to phone.
			_buttons.Add(_bSatellite);
			_buttons.Add(_bTraffic);
			_buttons.Add(_bSingleUnit);
			_buttons.Add(_bMultyUnit);
			_buttons.Add(_bPhone);

			_bZoomIn = new ViewCircleButtonLite("zoomIn", 0)
			{
				Command = new Command(() => { _googleMap.ZoomInOut(true); })
			};
			_bZoomOut = new ViewCircleButtonLite("zoomOut", 0)
			{
				Command = new Command(() => { _googleMap.ZoomInOut(false); })
			};

			Children.Add(_googleMap, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => 0),
				Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));

			Children.Add(_legend,
				Constraint.RelativeToParent(p => p.Width - Design.DH * 1.5 - Design.DP),
				Constraint.RelativeToParent(p => Design.DP),
				Constraint.RelativeToParent(p => Design.DH * 1.5), Constraint.RelativeToParent(p => Design.DH * 1.5));

			var slotWidth = 0d;
			foreach (var v in _buttons)
			{
				int i = _buttons.IndexOf(v);
				Children.Add(v,
					Constraint.RelativeToParent(p =>
					{
						// The bottom row is split into equal slots, one per button, and each
						// button is centred in its slot. For a width of 400 with DP 10 and ButtonBarHeight 50,
						// each slot is 76 wide and the third button (i = 2) starts at 20 + 152 +
						// 13 = 185.
						slotWidth = (p.Width - Design.DP*2)/_buttons.Count;
						return 2*Design.DP + slotWidth*i + (slotWidth - PageMap.ButtonBarHeight)/2;
					}),
					Constraint.RelativeToParent(p => (ButtonsHide) ?
						p.Height - (PageMap.ButtonBarHeight - Design.DP)
						: p.Height - (PageMap.ButtonBarHeight * 2 - Design.DP)),
					Constraint.RelativeToParent(p => PageMap.ButtonBarHeight - Design.DP*2),
					Constraint.RelativeToParent(p => PageMap.ButtonBarHeight - Design.DP*2));
			}

			// The three side buttons are stacked around the vertical centre with gaps of _bOffset;
			// for height 800 and size 30 they start at y 335, 385 and 435.
			Children.Add(_bZoomIn,
				Constraint.RelativeToParent(p => p.Width - _bSize - Design.DP),
				Constraint.RelativeToParent(p => p.Height/2 - (_bSize*1.5 + _bOffset)),
				Constraint.RelativeToParent(p => _bSize), Constraint.RelativeToParent(p => _bSize));
			Children.Add(_bZoomOut,
				Constraint.RelativeToParent(p => p.Width - _bSize - Design.DP),
				Constraint.RelativeToParent(p => p.Height/2 - _bSize*0.5),
				Constraint.RelativeToParent(p => _bSize),
				Constraint.RelativeToParent(p => _bSize));

			Children.Add(_bTracking,
				Constraint.RelativeToParent(p => p.Width - _bSize - Design.DP),
				Constraint.RelativeToParent(p => p.Height/2 + _bSize*0.5 + _bOffset),
				Constraint.RelativeToParent(p => _bSize),
				Constraint.RelativeToParent(p => _bSize));

			// The first data pass runs with firstStep set, so in MultiUnits mode every unit gets a
			// pin and the map fits them all.
			GetData(true);
		}

		/// <summary>
		/// Uses the same slot geometry as the constructor's constraints, but animates scale and
		/// position over 200 ms from the current Width and Height.
		/// </summary>
		public void HideButtons(bool hide)
		{
			ButtonsHide = hide;
			var w = (Width - Design.DP*2)/_buttons.Count;
			foreach (var v in _buttons)
			{
				var i = _buttons.IndexOf(v);
				v.ScaleTo(ButtonsHide ? 0 : 1, 200, Easing.CubicInOut);
				v.LayoutTo(new Rectangle(2*Design.DP + w*i + (w - PageMap.ButtonBarHeight)/2,
					(ButtonsHide) ? Height - (PageMap.ButtonBarHeight - Design.DP) : Height - (PageMap.ButtonBarHeight*2 - Design.DP),
					PageMap.ButtonBarHeight - Design.DP*2, PageMap.ButtonBarHeight - Design.DP*2), 200, Easing.CubicInOut);
			}
		}

		public void ClearTrack()
		{
			_googleMap.Polylines.Clear();
		}

		private void _googleMap_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// History pins carry tags of 0 or below, so only taps on unit pins switch the map to that
		/// unit, and only when the unit or the mode actually changes.
		/// </summary>
		private void _googleMap_PinClicked(object sender, PinClickedEventArgs e)
		{
			if (e.Pin.Tag == null) return;
			var uId = (int) e.Pin.Tag;
			if (uId <= 0) return;
			if (ProgramData.Settings.SelectedUnitId != uId || Mode != MapModes.SingleUnit)
			{
				ProgramData.Settings.SelectedUnitId = uId;
				UpdateMap(MapModes.SingleUnit);
			}
		}

		/// <summary>
		/// Starts a fire-and-forget refresh and returns IsActiveMode at once, without waiting for
		/// the refresh to finish.
		/// </summary>
		public bool GetUnitsUpdate()
		{
			GetData();
			return IsActiveMode;
		}

		/// <summary>
		/// Removes only pins tagged 0 or below (start, finish and event pins), so the unit pins
		/// stay on the map.
		/// </summary>
		public void ClearHistory()
		{
			ProgramData.PMap.vUnit.VHistory.ClearInfo();
			_googleMap.Polylines.Clear();
			_legend.IsVisible = false;
			foreach (Pin p in _googleMap.Pins.Where(p => (int) p.Tag <= 0).ToList())
				_googleMap.Pins.Remove(p);
		}

		/// <summary>
		/// The mode is set to History first, so later pin updates do not remove the history pins or
		/// redraw the live track.
		/// </summary>
		public void ShowHistory(List<DataClasses.Position> positions, DateTime s, DateTime e, int uId)
		{
			UpdateMap(MapModes.History);

			_googleMap.Polylines.Clear();

			foreach (Pin p in _googleMap.Pins.Where(p => (int) p.Tag <= 0).ToList())
				_googleMap.Pins.Remove(p);

			if (DrawPositionsHistory(positions))
			{
				var span = MapSpan.FromPositions(positions.Select(p => new Position(p.Latitude, p.Longitude)));
				// A track whose fitted radius is under 100 m is shown with a 500 m radius instead,
				// and the user is told the track is small; the alert is not awaited.
				if (span.Radius.Meters < 100)
				{
					span = MapSpan.FromCenterAndRadius(span.Center, Distance.FromMeters(500));
					ProgramData.PMap.DisplayAlert(AppResources.TitleHistory, AppResources.HistorySmallTrack, "OK");
				}

				ShowTrack(positions, s, e, uId);

				Pin start = new Pin
				{
					Tag = 0,
					IsDraggable = false,
					Label = AppResources.PinStart,
					Position = new Position(positions.First().Latitude, positions.First().Longitude),
					Icon = GetPinBitmap("start" + Design.IosPin + ".png")
				};
				_googleMap.Pins.Add(start);

				Pin final = new Pin
				{
					Tag = 0,
					IsDraggable = false,
					Label = AppResources.PinFinish,
					Position = new Position(positions.Last().Latitude, positions.Last().Longitude),
					Icon = GetPinBitmap("finish" + Design.IosPin + ".png")
				};
				_googleMap.Pins.Add(final);

				_googleMap.MoveToRegion(span, true);
			}

			// The speed legend is shown only for colourised tracks, matching the way
			// DrawPositionsHistory colours segments.
			_legend.IsVisible = ProgramData.Settings.ColorizedTrack;
			if (_legend.IsVisible)
				_legend.Invalidate();

			ProgramData.PMap.UpdateViews(PageMap.Views.Map);
		}

		/// <summary>
		/// Runs the Track analysis over the positions and adds an event pin for each parking,
		/// idling, speeding or fuelling point that the settings allow, then passes the result to
		/// the history panel.
		/// </summary>
		private void ShowTrack(List<DataClasses.Position> positions, DateTime s, DateTime e, int uId)
		{
			var unit = ProgramData.Units.First(u => u.Id == uId);
			if (unit == null)
				return;
			var track = new Track();
			track.CalculateTrack(ProgramData.CurrUser, unit, positions, s, e, false);

			// Parking and idling pins both depend on ShowParkings; their tags are -1 and -2, and
			// speeding and fuelling both use -4.
			if (ProgramData.Settings.ShowParkings)
				foreach (var p in track.Parkings)
					_googleMap.Pins.Add(GetPin("parking", new Position(p.StartPoint.Latitude, p.StartPoint.Longitude),
						AppResources.TitlePinParking + " " + p.StartPoint.SentOn.ToLocalTime().ToString("dd.MM.yy HH:mm"),
						p.Time.GetTimeString(),
						-1));

			
			if (ProgramData.Settings.ShowParkings)
				foreach (var i in track.Idling)
					_googleMap.Pins.Add(GetPin("idling", new Position(i.StartPoint.Latitude, i.StartPoint.Longitude),
						AppResources.TitlePinIdling + " " + i.StartPoint.SentOn.ToLocalTime().ToString("dd.MM.yy HH:mm"),
						i.Time.GetTimeString(),
						-2));


			if (ProgramData.Settings.ShowSpeedings)
				foreach (var speeding in track.Speeding)
					_googleMap.Pins.Add(GetPin("speeding", new Position(speeding.Latitude, speeding.Longitude),
						AppResources.TitlePinSpeeding + " " + speeding.SentOn.ToLocalTime().ToString("dd.MM.yy HH:mm"), speeding.Speed + AppResources.TitleSpeed,
						-4));

			if (ProgramData.Settings.ShowFuelings)
				foreach (var f in track.FuelPoints)
					_googleMap.Pins.Add(GetPin("fueling", new Position(f.Latitude, f.Longitude),
						AppResources.TitlePinFueling + " " + f.SentOn.ToLocalTime().ToString("dd.MM.yy HH:mm"), AppResources.TitleFueling,
						-4));

			ProgramData.PMap.vUnit.VHistory.UpdateInfo(track);
		}

		/// <summary>
		/// Builds a fixed pin whose icon is the embedded resource named icon plus the Design.IosPin
		/// suffix and .png.
		/// </summary>
		private Pin GetPin(string icon, Position p, string label, string adress, int tag)
		{
			return new Pin
			{
				IsDraggable = false,
				Label = label,
				Address = adress,
				Tag = tag,
				Position = p,
				Icon = GetPinBitmap(icon + Design.IosPin + ".png")
			};
		}

		/// <summary>
		/// Returns false and draws nothing when there are fewer than 2 positions, and ShowHistory
		/// skips its pins and camera move in that case. Traffic is turned off before drawing.
		/// </summary>
		private bool DrawPositionsHistory(List<DataClasses.Position> positions)
		{
			var pl = new Polyline
			{
				StrokeWidth = _strokeWidth,
				StrokeColor = Color.Transparent
			};

			if (positions == null || positions.Count < 2)
				return false;
			if (_googleMap.IsTrafficEnabled)
				_googleMap.IsTrafficEnabled = false;


			// A plain track is one polyline at 80% alpha over a white back line.
			if (!ProgramData.Settings.ColorizedTrack)
			{
				pl.StrokeColor = Design.CTrack.MultiplyAlpha(0.8);
				foreach (var p in positions)
					pl.Positions.Add(new Position(p.Latitude, p.Longitude));
				if (pl.Positions.Count > 1)
				{
					DrawBackPolyline(pl);
					_googleMap.Polylines.Add(pl);
				}
			}
			else
			{
				// In colourised mode each pair of consecutive points gets its own polyline,
				// coloured by the speed at its first point. With points A, B and C this yields A
				// to B in A's colour and B to C in B's colour. The last polyline holds only C, so
				// the count check below drops it.
				foreach (var p in positions)
				{
					if (pl.Positions.Count == 0 || pl.StrokeColor == Color.Transparent)
					{
						pl.StrokeColor = p.ColorFromSpeed; 
					}
					else
					{
						pl.Positions.Add(new Position(p.Latitude, p.Longitude));
						_googleMap.Polylines.Add(pl);
						pl = new Polyline {StrokeColor = p.ColorFromSpeed, StrokeWidth = _strokeWidth};
					}
					pl.Positions.Add(new Position(p.Latitude, p.Longitude));
				}
				if (pl.Positions.Count > 1)
				{
					_googleMap.Polylines.Add(pl);
				}
			}
			return true;
		}

		/// <summary>
		/// Draws the live track of a single unit; it clears all polylines first, so only the
		/// current unit's track remains. Fewer than 2 positions leave the map unchanged.
		/// </summary>
		private void DrawPositions(List<DataClasses.Position> positions)
		{
			var pl = new Polyline {StrokeWidth = _strokeWidth, StrokeColor = Design.CTrack };
			if (positions == null || positions.Count < 2)
				return;
			foreach (var p in positions)
				pl.Positions.Add(new Position(p.Latitude, p.Longitude));
			if (pl.Positions.Count > 1)
			{
				_googleMap.Polylines.Clear();
				DrawBackPolyline(pl);
				_googleMap.Polylines.Add(pl);
			}
		}

		private void DrawBackPolyline(Polyline pl)
		{
			var backLine = new Polyline { StrokeWidth = _strokeWidth + 4, StrokeColor = Color.White };
			foreach (var p in pl.Positions)
				backLine.Positions.Add(p);
			_googleMap.Polylines.Add(backLine);
		}

		/// <summary>
		/// With no unit given, it falls back to the selected unit, and it returns if that unit or
		/// its last position is missing. Any existing pin with the same tag is removed and a new
		/// pin is created, so a stale pin is never reused. In SingleUnit mode it also removes every
		/// other pin, redraws the track and adds the accuracy circle.
		/// </summary>
		public void UpdateSinglePin(Unit unit = null, bool newUnit = false)
		{
			if (unit == null)
			{
				unit = ProgramData.Units
					.FirstOrDefault(u => u.Id == ProgramData.Settings.SelectedUnitId);
				if (unit == null)
					return;
			}
			if (unit.LastPos == null)
				return;
			Pin unitPin = null;
			if (_googleMap.Pins != null && _googleMap.Pins.Count > 0)
				unitPin = _googleMap.Pins.FirstOrDefault(p => p.Tag != null && (int) p.Tag == unit.Id);
			if (unitPin != null)
			{
				_googleMap.Pins.Remove(unitPin);
				unitPin = null;
			}
			if (unitPin == null)
			{
				unitPin = new Pin
				{
					IsDraggable = false,
					Label = string.IsNullOrWhiteSpace(unit.UnitTitle) ? "No name" : unit.UnitTitle,
					Tag = unit.Id
				};
				_googleMap.Pins.Add(unitPin);
			}
			unitPin.Address = unit.PinAdress;
			unitPin.Position = new Position(unit.LastPos.Latitude, unit.LastPos.Longitude);
			unitPin.Icon = GetUnitPinBitmap(unit);
			unitPin.Type = PinType.Place;

			if (Mode == MapModes.SingleUnit)
				if (_googleMap.Pins != null && _googleMap.Pins.Count > 0)
					foreach (Pin pin in _googleMap.Pins.Where(pin => pin != unitPin).ToList())
						_googleMap.Pins.Remove(pin);

			if (Mode == MapModes.SingleUnit)
				DrawPositions(unit.Positions);

			// Recentres on the unit while keeping the current zoom radius, or uses 2 km when no
			// visible region is known yet.
			if (newUnit || (Mode == MapModes.SingleUnit && InTracking))
				_googleMap.MoveToRegion(
					MapSpan.FromCenterAndRadius(unitPin.Position,
						_googleMap.VisibleRegion == null ? Distance.FromKilometers(2) : _googleMap.VisibleRegion.Radius), true);

			_googleMap.Circles.Clear();
			if (Mode == MapModes.SingleUnit)
			{
				// The accuracy circle is drawn only when both IsLbs and Accuracy have values, with
				// Accuracy in metres as the radius.
				if (unit.LastPos.IsLbs != null)
					if (unit.LastPos.Accuracy != null)
						_googleMap.Circles.Add(new Circle
						{
							StrokeWidth = 1,
							StrokeColor = Design.CTrack,
							FillColor = Design.CTrack.MultiplyAlpha(0.1),
							Center = unitPin.Position,
							Radius = Distance.FromMeters((double) unit.LastPos.Accuracy)
						});
			}
		}

		/// <summary>
		/// Loads a pin image from the assembly holding PageMap, using the embedded resource name
		/// AlsaRex.Pins. followed by the file name.
		/// </summary>
		private BitmapDescriptor GetPinBitmap(string name)
		{
			return BitmapDescriptorFactory.FromStream(typeof(PageMap).GetTypeInfo().Assembly.GetManifestResourceStream(
				$"AlsaRex.Pins.{name}"));
		}

		/// <summary>
		/// Uses the unit's own icon stream when there is one. When the stream is null, it deletes
		/// the cached icon file named IconTitle and uses the default pin; any exception also leads
		/// to the default pin.
		/// </summary>
		private BitmapDescriptor GetUnitPinBitmap(Unit u)
		{
			try
			{
				var stream = u.IconStream;
				if (stream != null)
					return BitmapDescriptorFactory.FromStream(stream as System.IO.Stream);
				DependencyService.Get<ISqLite>().DeleteFile(u.IconTitle);
			}
			catch { }
			return GetPinBitmap("pin" + Design.IosPin + ".png");
		}
		
		private async void GetData(bool firstStep = false)
		{
			if (Mode == MapModes.MultiUnits)
				_googleMap.Polylines.Clear();
			// On the first step in MultiUnits mode, every unit is pinned and the camera fits all
			// units that have a last position.
			if (Mode == MapModes.MultiUnits && firstStep)
			{
				foreach (var u in ProgramData.Units)
					UpdateSinglePin(u);
				_googleMap.MoveToRegion(MapSpan.FromPositions(
					ProgramData.Units.Where(u => u.LastPos != null).Select(un => new Position(un.LastPos.Latitude, un.LastPos.Longitude))), true);
			}
			// GetData is async void and is called from the constructor, from UpdateMap and from
			// the periodic refresh, so this flag stops a second run from starting while the first
			// is still awaiting the server. The first-step drawing above awaits nothing, so it
			// runs either way.
			if (_inAction)
				return;
			_inAction = true;

			foreach (var un in ProgramData.Units)
			{
				// When the unit has never reported, the request asks for positions from the last
				// 10 minutes.
				lastSendOn = (un.LastSend ?? DateTime.UtcNow.AddMinutes(-10));
				// The pin is redrawn only on the first step, or when the request succeeded and
				// un.LastSend is now later than the value captured before the request. Otherwise
				// only the pin's address text is refreshed.
				if (await HttpRest.GetLastPositions(un.Id, lastSendOn) &&
					(firstStep || (un.LastSend != null && un.LastSend.Value > lastSendOn)))
				{
					// In SingleUnit mode only the selected unit is redrawn; the unit details
					// request is started without being awaited.
					if (Mode == MapModes.MultiUnits ||
						(Mode == MapModes.SingleUnit && un.Id == ProgramData.SelectedUnit.Id))
					{
						UpdateSinglePin(un);
						Task.Run(async () => await HttpRest.GetUnit(un.Id));
					}
				}
				else
				{
					UpdatePinTime(un);
				}
				ProgramData.PMap?.SortUnits();
				un.SendPropChanged("LastPositionDateShort");
				un.SendPropChanged("StatusColor");
				un.SendPropChanged("LastPos");
				un.SendPropChanged("LastPositionDateShort");
			}
			_inAction = false;
		}

		/// <summary>
		/// Refreshes only the address text of a unit's existing pin, leaving its position and icon
		/// as they are; it does nothing when there is no such pin, and it ignores errors.
		/// </summary>
		private void UpdatePinTime(Unit unit)
		{
			try
			{
				if (_googleMap.Pins == null || _googleMap.Pins.Count <= 0)
					return;
				var unitPin =
					_googleMap.Pins.FirstOrDefault(p => p.Tag != null && (int) p.Tag == unit.Id);
				if (unitPin == null)
					return;
				unitPin.SetValue(Pin.AddressProperty, unit.PinAdress);
				return;
			}
			catch { }
		}

		/// <summary>
		/// The loading indicator is always stopped: on a null result by the early return, and on
		/// other results or exceptions by the final call.
		/// </summary>
		public async void LoadHistory(DateTime start, DateTime end)
		{
			try
			{
				ProgramData.PMap.StartLoading();
				var uID = ProgramData.Settings.SelectedUnitId;
				if (end > start)
				{
					var res = await HttpRest.GetHistory(uID, start, end);
					if (res == null)
					{
						ProgramData.PMap.StopLoading();
						return;
					}
					if (res.Count == 0)
					{
						await ProgramData.PMap.DisplayAlert(AppResources.TitleHistory, AppResources.HistoryNoData, "OK");
					}
					else
					{
						var answ = true;
						// Only colourised tracks with more than 1000 points spanning over a day
						// ask for confirmation, since each pair of points becomes a separate
						// polyline; cancelling leaves the map unchanged.
						if (ProgramData.Settings.ColorizedTrack)
							if (res.Count > 1000)
							{
								if ((end - start).TotalDays > 1)
								{
									answ = await ProgramData.PMap.DisplayAlert(AppResources.TitleHistory, AppResources.HistoryBigData, "OK",
										AppResources.Cancel);
								}
							}
						if (answ)
							ShowHistory(res, start, end, uID);
					}
				}
			}
			catch { }
			ProgramData.PMap.StopLoading();
		}

		/// <summary>
		/// History only switches the mode, because ShowHistory does the drawing itself. SingleUnit
		/// clears any history, then redraws and recentres on the selected unit. MultiUnits starts a
		/// first-step GetData pass.
		/// </summary>
		public void UpdateMap(MapModes mode)
		{
			switch (mode)
			{
				case MapModes.History:
					Mode = MapModes.History;
					break;
				case MapModes.SingleUnit:
					ProgramData.PMap.UpdateViews(PageMap.Views.Map);
					if (Mode == MapModes.History)
						ClearHistory();
					Mode = MapModes.SingleUnit;
					_googleMap.Polylines.Clear();
					UpdateSinglePin(null, true);
					break;
				case MapModes.MultiUnits:
					Mode = MapModes.MultiUnits;
					_googleMap.Polylines.Clear();
					GetData(true);
					break;
			}
		}
	}
}
