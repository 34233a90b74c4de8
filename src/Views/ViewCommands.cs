/*
 * Builds a scrollable column of CommandTemplate views, one for each entry in the shared Commands
 * list and in the same order. The views sit in an inner RelativeLayout, and each view's top is
 * tied to the bottom of the view before it. Expanding one template collapses all the others.
 * UpdateCommands shows only the commands the selected unit supports, then forces a new layout so
 * every position and height is worked out again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Constraint = Xamarin.Forms.Constraint;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.Controls;

namespace AlsaRex.Views
{
	public class ViewCommands : RelativeLayout
	{
		/// <summary>
		/// Static, so every ViewCommands builds its templates from these same command objects, and
		/// the list order fixes the order on screen.
		/// </summary>
		public static List<CommandBase> Commands = new List<CommandBase>
				{
					new CommandSetNumber(),
					new CommandSetPassword(),
					new CommandSetTimeZone(),
					new CommandUpdateBalance1000(),
					new CommandUpdateBalanceOther(),
					new CommandUpdateLocation(),
					new CommandLockEngine(),
					new CommandBlockWorkMode(),
					new CommandBlockDataMode(),
					new CommandSmsFormat(),
					new CommandBlockWorkTime(),
					new CommandBlockMove(),
					new CommandMotionSensorInterval(),
					new CommandUssdSet(),
					new CommandBalanceMin(),
					new CommandSnuper(),
					new CommandSOS(),
					new CommandOdomert(),
					new CommandMachineHours()
				};

		private readonly RelativeLayout _rlContent;
		private readonly ScrollView _svContent;
		private readonly List<CommandTemplate> _views = new List<CommandTemplate>();

		public ViewCommands()
		{
			_rlContent = new RelativeLayout();

			_svContent = new ScrollView
							{
								Padding = new Thickness(Design.DP),
								Content = _rlContent
							};

			foreach (var c in Commands)
			{
				var cv = new CommandTemplate(c, this);
				_views.Add(cv);

				// The handler captures cv, so whichever view raises Expanded stays open while
				// every other template is collapsed.
				cv.Expanded += () =>
				{
					foreach (var v in _views.Where(v => v != cv))
						v.IsControlsCollapsed = true;
				};
			}

			for (var i = 0; i < _views.Count; i++)
			{
				var view = _views[i];

				// Height rule: a hidden view gets 0, a collapsed one gets DH, and an expanded one
				// adds DH + 2·DP per parameter, counting at least one row; for example, two
				// parameters give DH + 2(DH + 2DP) = 3DH + 4DP.
				if (i == 0)
				{
					_rlContent.Children.Add(view,
					  Constraint.RelativeToParent(p => 0),
					  Constraint.RelativeToParent(p => 0),
					  Constraint.RelativeToParent(p => p.Width),
					  Constraint.RelativeToParent(p => view.IsVisible ? Design.DH + (view.IsControlsCollapsed ? 0 : (Design.DH + 2 * Design.DP) * Math.Max(1, view.Command.ParamsNames.Count)) : 0));
				}
				else
				{
					// The previous view's bottom plus a DP gap, but no gap when it is hidden, so
					// hidden views take up no space.
					var vPrev = _views[i - 1];

					_rlContent.Children.Add(view,
					  Constraint.RelativeToParent(p => 0),
					  Constraint.RelativeToView(vPrev, (p, v) => v.Y + v.Height + (vPrev.IsVisible ? Design.DP : 0)),
					  Constraint.RelativeToParent(p => p.Width),
					  Constraint.RelativeToParent(p => view.IsVisible ? Design.DH + (view.IsControlsCollapsed ? 0 : (Design.DH + 2 * Design.DP) * Math.Max(1, view.Command.ParamsNames.Count)) : 0));
				}
			}

			Children.Add(_svContent,
			  Constraint.RelativeToParent(p => 0),
			  Constraint.RelativeToParent(p => 0),
			  Constraint.RelativeToParent(p => p.Width),
			  Constraint.RelativeToParent(p => p.Height));

			UpdateCommands();
		}

		public void UpdateCommands()
		{
			var unit = ProgramData.SelectedUnit;

			foreach (var v in _views)
			{
				if (unit == null)
				{
					// With no unit selected, every command is hidden.
					v.IsVisible = false;
					continue;
				}

				var isSupported = false;

				// A gosafe6s unit is matched by its own model; any other unit counts as supported
				// if any known model of the same type is listed in SupportByModels.
				if (unit.Type.ToLower() == "gosafe6s" && unit.UnitModel != null)
				{
					var model = unit.UnitModel.ToLower();

					if (v.Command.SupportByModels.FirstOrDefault(m => m.ToLower() == model.ToLower()) != null)
						isSupported = true;
				}
				else
				{
					foreach (var info in ProgramData.UnitsInfo.Where(i => i.Type == unit.Type))
					{
						if (v.Command.SupportByModels.FirstOrDefault(i => i.ToLower() == info.Model.ToLower()) != null)
						{
							isSupported = true;
							break;
						}
					}
				}

				v.IsVisible = isSupported;

				if (v.IsVisible)
				{
					// The two balance commands also need USSD balance settings on the unit.
					if (v.Command.GetType() == typeof(CommandUpdateBalance1000) || v.Command.GetType() == typeof(CommandUpdateBalanceOther))
						v.IsVisible = unit.BalanceSettings?.Ussd != null;
				}
			}

			// Visibility changes here, so forcing a layout makes the constraints read the new
			// IsVisible values.
			_rlContent.ForceLayout();
			_svContent.ForceLayout();
		}
	}
}
