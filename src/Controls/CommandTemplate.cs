/*
 * Builds one expandable card for a device command: a tappable title row above a hidden panel whose
 * inputs and send button depend on the command's CommandType. The constructor does all the wiring.
 * Each case of its switch creates the parameter controls and attaches a Clicked handler that
 * rejects demo users and validates the inputs. The handler then formats Command.CommandFormat with
 * them, posts the result through HttpRest.SendCommand for ProgramData.SelectedUnit and reports
 * success or failure in an alert. Tapping the title flips IsControlsCollapsed, which shows or
 * hides the panel, raises Expanded when opening and calls the owning ViewCommands to update.
 * Layout uses RelativeLayout constraint lambdas, so positions are recomputed from the current
 * widths and from Design.DH and Design.DP.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using AlsaRex.DataClasses;
using AlsaRex.Exts;
using AlsaRex.Helpers;
using AlsaRex.Resx;
using AlsaRex.Views;

namespace AlsaRex.Controls
{
  /// <summary>
  /// A RelativeLayout card for one CommandBase, made of a rounded background, a title row Design.DH
  /// tall and an expandable panel placed directly below the title; the card clips its children to
  /// its own bounds.
  /// </summary>
  public class CommandTemplate : RelativeLayout
  {
    /// <summary>
    /// Signature of the Expanded event; it carries no arguments, so a handler knows which card
    /// opened only from the instance it subscribed to.
    /// </summary>
    public delegate void OnExpand();


    /// <summary>
    /// Owning commands view; its UpdateCommands is called after every assignment to
    /// IsControlsCollapsed.
    /// </summary>
    private readonly ViewCommands _mainView;
    /// <summary>
    /// The panel holding the parameter controls and send button, kept so the IsControlsCollapsed
    /// setter can toggle its visibility after construction.
    /// </summary>
    private readonly RelativeLayout _rlExpandable;
    /// <summary>
    /// Parameter views created for CommandTypes.Standart, in the order of Command.ParamsNames; the
    /// Standart send handler casts element 0 to ExtendedEntry or ExtendedPicker depending on the
    /// command class. Other command types leave this list empty.
    /// </summary>
    private readonly List<View> _vParams;


    /// <summary>
    /// Builds the whole card in one pass: first the title, then the type-specific panel with its
    /// handlers, then the three top-level children. Command is assigned before the switch because
    /// the handlers and layout lambdas read it through the field.
    /// </summary>
    public CommandTemplate(CommandBase command, ViewCommands mainView)
    {
      _mainView = mainView;
      // Writes the backing field, not the property, because the setter would dereference
      // _rlExpandable, which is still null here, and call into the main view during construction.
      // The panel is created invisible below, which matches this collapsed start.
      _isControlsCollapsed = true;
      Command = command;

      // block
      IsClippedToBounds = true;

      // frame
      var rlBlock = new RelativeLayout();

      // expandable
      var rlExpandable = new RelativeLayout { IsVisible = false };
      // Stored here so that later toggling reaches the same panel that the switch fills.
      _rlExpandable = rlExpandable;


      // base
      var lCommand = new ExtendedLabel
                     {
                       TextColor = Design.White,
                       HorizontalTextAlignment = TextAlignment.Center,
                       Text = command.DisplayName
                     };
      // Tapping the title inverts IsControlsCollapsed; the setter then does the showing, hiding
      // and notification.
      lCommand.GestureRecognizers.Add(new TapGestureRecognizer
                                      {
                                        Command =
                                          new Command(() => { IsControlsCollapsed = !IsControlsCollapsed; })
                                      });


      // send button
      _vParams = new List<View>();

      // One button instance serves whichever case the switch takes. Each case except
      // LockUnlockEngine attaches one Clicked handler to it and places it; LockUnlockEngine uses
      // its own two buttons instead.
      var bSend = new ExtendedButton(TextAlignment.Center) { Text = AppResources.TitleCommandSend };

      // Busy flag used only by the Standart handler; it is a captured local, so each card has its
      // own flag, and clicks that arrive while a send is awaiting return at once.
      bool inAction = false;
      // Width reserved on the right for the send button in most layouts. The button is inset by DP
      // on both sides, so its drawn width is sSendWidth - 2*DP, and an input placed beside it ends
      // 2*DP before the button starts.
      int sSendWidth = Design.DH * 4;

      // CommandType selects both the inputs and how the parameter string is built. Every handler
      // fills the placeholders of Command.CommandFormat with string.Format, so the number and
      // order of arguments each case passes must cover the placeholders in that format string.
      switch (command.CommandType)
      {
        // Generic case: the concrete command class, matched by exact GetType equality, decides how
        // the parameter is built, and the inputs are generated from Command.ParamsNames and
        // ParamsKeyboards.
        case CommandTypes.Standart:

          // send
          bSend.Clicked += async (s, e) =>
                           {
                             // Every send handler in this switch starts with this demo check; a
                             // demo user only gets an alert, and nothing is loaded or sent.
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             // Drops a click that arrives while an earlier send from this card is
                             // still in progress; the flag is cleared on each validation failure
                             // and after the send's alert.
                             if (inAction)
                             {
                               return;
                             }
                             inAction = true;
                             // Loading starts before validation, which is why each validation
                             // failure below calls StopLoading before it returns.
                             ProgramData.PMap.StartLoading();

                             // Stays empty unless one of the class checks below matches, and is
                             // then sent as is. The checks are separate ifs, but exact type
                             // comparison lets at most one of them match.
                             string par = string.Empty;

                             // set number
                             if (Command.GetType() == typeof(CommandSetNumber))
                             {

                               // validate
                               string p = ((ExtendedEntry)_vParams[0]).Text;
                               // The entry text must be non-blank and pass IsPhoneNumber. On
                               // failure the loading indicator stops, the alert shows and inAction
                               // is cleared so the user can try again.
                               if (string.IsNullOrWhiteSpace(p) || !p.IsPhoneNumber())
                               {
                                 ProgramData.PMap.StopLoading();
                                 await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                   AppResources.RegPhoneNotValid, "OK");
                                 inAction = false;
                                 return;
                               }


                               // The validated text fills the single placeholder of CommandFormat.
                               par = string.Format(Command.CommandFormat, p);
                             }


                             // set password
                             if (Command.GetType() == typeof(CommandSetPassword))
                             {

                               // validate
                               string p = ((ExtendedEntry)_vParams[0]).Text;
                               // Same pattern as the phone number, validated with IsPassword4 and
                               // reported with TitleCommandPasswordNotValid.
                               if (string.IsNullOrWhiteSpace(p) || !p.IsPassword4())
                               {
                                 ProgramData.PMap.StopLoading();
                                 await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                   AppResources.TitleCommandPasswordNotValid, "OK");
                                 inAction = false;
                                 return;
                               }


                               par = string.Format(Command.CommandFormat, p);
                             }


                             // update position
                             if (Command.GetType() == typeof(CommandUpdateLocation))
                             {
                               // Uses the format string unchanged, with no argument substituted
                               // and no input read.
                               par = Command.CommandFormat;
                             }


                             // update balance for uagsm_sollerio1000 and sollerio1500 (ussd 100)
                             if (Command.GetType() == typeof(CommandUpdateBalance1000))
                             {
                               // Fills the format with the selected unit's
                               // BalanceSettings.UssdCorrect value; no user input is read.
                               par = string.Format(Command.CommandFormat,
                                 ProgramData.SelectedUnit.BalanceSettings.UssdCorrect);
                             }


                             // update balance for other (need use device calling)
                             if (Command.GetType() == typeof(CommandUpdateBalanceOther))
                             {
                               // Passes UssdCorrect twice, for a format that references it at two
                               // positions; string.Format ignores arguments that the format does
                               // not reference.
                               par = string.Format(Command.CommandFormat,
                                 ProgramData.SelectedUnit.BalanceSettings.UssdCorrect,
                                 ProgramData.SelectedUnit.BalanceSettings.UssdCorrect);
                             }


                             // set time zone
                             if (Command.GetType() == typeof(CommandSetTimeZone))
                             {
                               // An index of -1 means no picker entry is chosen, so the user is
                               // asked to select a zone and both the flag and the loading state
                               // are reset.
                               if (((ExtendedPicker)_vParams[0]).SelectedIndex == -1)
                               {
                                 ProgramData.PMap.StopLoading();
                                 await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                   AppResources.TitleCommandTimeZoneSelect, "OK");
                                 inAction = false;
                                 return;
                               }

                               // Looks the zone up in TimeZones by picker index. The picker was
                               // filled from the same list in the same order, so index k maps to
                               // entry k; for example, index 16 gives "+03:00".
                               string tz = TimeZones[((ExtendedPicker)_vParams[0]).SelectedIndex];
                               par = string.Format(Command.CommandFormat, tz);
                             }

                             // send
                             bool res = await HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(), par);
                             // The result of SendCommand only selects which alert text is shown;
                             // the flag and the loading indicator are reset only after the alert's
                             // task completes.
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild,
                               "OK");
                             inAction = false;
                             ProgramData.PMap.StopLoading();
                           };

          // Without parameters the panel holds only the send button at its right edge. The panel
          // is then one row tall, because its height uses Math.Max(1, count).
          if (Command.ParamsNames.Count == 0)
          {
            rlExpandable.Children.Add(bSend,
              () => rlExpandable.Width - sSendWidth + Design.DP,
              () => Design.DP,
              () => sSendWidth - 2 * Design.DP,
              () => rlExpandable.Height - 2 * Design.DP);
          }
          else
          {
            // Builds one row per parameter name; the send button goes into the last row only.
            for (int i = 0; i < Command.ParamsNames.Count; i++)
            {
              // Copies the loop variable, because a C# for-loop variable is shared by all
              // iterations. Without the copy, the Y constraint lambda below would read its final
              // value, Count, and place every row at the same offset.
              int i1 = i;
              var rlParams = new RelativeLayout();

              View paramView;
              // Time zone commands get a picker built from TimeZones. Every other Standart command
              // gets a text entry with the name as placeholder and the keyboard at the same index,
              // so ParamsKeyboards must be at least as long as ParamsNames.
              if (Command.GetType() == typeof (CommandSetTimeZone))
              {
                var picker = new ExtendedPicker {Title = Command.ParamsNames[i]};
                foreach (string str in TimeZones)
                {
                  // Each zone string is added to the picker with its spaces removed.
                  picker.Items.Add(str.Replace(" ", ""));
                }
                // Preselects an entry relative to index 13, which holds "00:00", using the value
                // returned by the ISqLite service. For example, a value of 2 selects index 15,
                // "+02:00", and a value of -5 selects index 8, "-05:00".
                picker.SelectedIndex = 13 + DependencyService.Get<ISqLite>().GetTimeZone();
                paramView = picker;
              }
              else
              {
                paramView = new ExtendedEntry
                            {
                              Placeholder = Command.ParamsNames[i],
                              Keyboard = Command.ParamsKeyboards[i]
                            };
              }

              // Added in row order, which is why the send handler's _vParams[0] is the control of
              // the first parameter.
              _vParams.Add(paramView);
              // The input fills the row minus the send-button column; that column is reserved in
              // rows without the button too, so all inputs line up.
              rlParams.Children.Add(paramView,
                () => Design.DP,
                () => Design.DP,
                () => rlParams.Width - sSendWidth - 2 * Design.DP,
                () => rlParams.Height - 2 * Design.DP);

              // Only the last row carries the send button, so with several parameters it sits
              // beside the final input.
              if (i == Command.ParamsNames.Count - 1)
              {
                rlParams.Children.Add(bSend,
                  () => rlParams.Width - sSendWidth + Design.DP,
                  () => Design.DP,
                  () => sSendWidth - 2 * Design.DP,
                  () => rlParams.Height - 2 * Design.DP);
              }


              // Rows are stacked at a fixed height of DH + 2*DP, and row i starts at i*(DH +
              // 2*DP). With two parameters, for example, the rows start at 0 and at DH + 2*DP,
              // which together match the panel height set at the end of the constructor.
              rlExpandable.Children.Add(rlParams,
                () => 0,
                () => i1 * (Design.DH + 2 * Design.DP),
                () => rlExpandable.Width,
                () => Design.DH + 2 * Design.DP);
            }
          }

          break;



        // Lock and unlock get two buttons of their own instead of the shared send button; they
        // differ only in the argument passed to CommandFormat, 0 or 1.
        case CommandTypes.LockUnlockEngine:

          // send lock
          var bLock = new ExtendedButton(TextAlignment.Center) {Text = AppResources.TitleCommandLockEngineLock};
          // After the demo check, sends the format filled with 0 and reports the result.
          bLock.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, 0));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };


          // send unlock
          var bUnlock = new ExtendedButton(TextAlignment.Center) {Text = AppResources.TitleCommandLockEngineUnlock};
          // Same as the lock handler, but with argument 1.
          bUnlock.Clicked += async (s, e) =>
                             {
                               if (ProgramData.CurrUser.IsDemo)
                               {
                                 await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                   AppResources.TitleDemoFail, "OK");
                                 return;
                               }

                               bool res =
                                 await
                                   HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                     string.Format(Command.CommandFormat, 1));
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                             };

          // command lock
          rlExpandable.Children.Add(bLock,
            () => Design.DP*2,
            () => Design.DP,
            () => rlExpandable.Width/2 - 2*Design.DP,
            () => rlExpandable.Height - Design.DP*2);


          // command unlock
          rlExpandable.Children.Add(bUnlock,
            () => rlExpandable.Width/2 + Design.DP,
            () => Design.DP,
            () => rlExpandable.Width/2 - 2*Design.DP,
            () => rlExpandable.Height - Design.DP*2);

          break;



        // Work mode is chosen from a picker whose items are the numbers 0 to 11 as text, so the
        // selected index equals the value and is sent directly.
        case CommandTypes.BlockWorkMode:

          // params
          var pBlockWorkMode = new ExtendedPicker {Title = Command.ParamsNames[0]};

          // select
          for (int i = 0; i <= 11; i++)
          {
            // Item i is the text of i, which keeps index and value equal.
            pBlockWorkMode.Items.Add(i.ToString());
          }

          // param
          rlExpandable.Children.Add(pBlockWorkMode,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          // send
          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             // With nothing selected, the click is ignored without an alert.
                             if (pBlockWorkMode.SelectedIndex == -1) return;
                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, pBlockWorkMode.SelectedIndex));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          // The button sits in the usual right-hand column, as tall as the picker.
          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - sSendWidth + Design.DP,
            () => Design.DP,
            () => sSendWidth - 2 * Design.DP,
            () => rlExpandable.Height - 2 * Design.DP);

          break;



        // Two pickers, each of which maps its localized options to one letter code by position;
        // the order of the picker items must stay in step with the letter lists in the handler.
        case CommandTypes.BlockDataMode:

          // params
          var pBlockDataMode1 = new ExtendedPicker {Title = Command.ParamsNames[0]};
          pBlockDataMode1.Items.Add(AppResources.TitleCommandBlockDataModeP11);
          pBlockDataMode1.Items.Add(AppResources.TitleCommandBlockDataModeP12);
          pBlockDataMode1.Items.Add(AppResources.TitleCommandBlockDataModeP13);
          pBlockDataMode1.Items.Add(AppResources.TitleCommandBlockDataModeP14);

          // The second picker has two options, matching the two-letter list in the handler.
          var pBlockDataMode2 = new ExtendedPicker {Title = Command.ParamsNames[1]};
          pBlockDataMode2.Items.Add(AppResources.TitleCommandBlockDataModeP21);
          pBlockDataMode2.Items.Add(AppResources.TitleCommandBlockDataModeP22);

          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             // Both pickers need a selection; otherwise the click does nothing.
                             if (pBlockDataMode1.SelectedIndex == -1 || pBlockDataMode2.SelectedIndex == -1) return;
                             // Maps the first picker's index to a letter, for example index 0 to
                             // "S" and index 3 to "A"; the list has as many entries as the picker
                             // has items.
                             string cmd1 = new List<string> {"S", "R", "U", "A"}[pBlockDataMode1.SelectedIndex];
                             string cmd2 = new List<string> {"G", "L"}[pBlockDataMode2.SelectedIndex];
                             // The two letters fill placeholders 0 and 1 of CommandFormat, in that
                             // order.
                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, cmd1, cmd2));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          // This two-row layout uses a narrower button column of DH*3 instead of sSendWidth, and
          // fixed row heights of DH.
          rlExpandable.Children.Add(pBlockDataMode1,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - Design.DH*3 - 2*Design.DP,
            () => Design.DH);

          // The second picker's Y is bound to the first picker's laid-out bounds, so it sits DP
          // below the first picker and follows it.
          rlExpandable.Children.Add(pBlockDataMode2,
            () => Design.DP,
            () => pBlockDataMode1.Y + pBlockDataMode1.Height + Design.DP,
            () => rlExpandable.Width - Design.DH*3 - 2*Design.DP,
            () => Design.DH);

          // The button shares the second row, aligned with the second picker.
          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - Design.DH*3 + Design.DP,
            () => pBlockDataMode1.Y + pBlockDataMode1.Height + Design.DP,
            () => Design.DH*3 - 2*Design.DP,
            () => Design.DH);

          break;



        // Same structure as BlockDataMode, with a three-option picker and a two-option picker.
        case CommandTypes.SmsFormat:

          // params
          var pSmsFormat1 = new ExtendedPicker {Title = Command.ParamsNames[0]};
          pSmsFormat1.Items.Add(AppResources.TitleCommandSmsFormatP11);
          pSmsFormat1.Items.Add(AppResources.TitleCommandSmsFormatP12);
          pSmsFormat1.Items.Add(AppResources.TitleCommandSmsFormatP13);

          var pSmsFormat2 = new ExtendedPicker {Title = Command.ParamsNames[1]};
          pSmsFormat2.Items.Add(AppResources.TitleCommandSmsFormatP21);
          pSmsFormat2.Items.Add(AppResources.TitleCommandSmsFormatP22);

          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             if (pSmsFormat1.SelectedIndex == -1 || pSmsFormat2.SelectedIndex == -1) return;
                             // Indexes 0, 1 and 2 of the first picker give "T", "Y" and "G"; the
                             // second picker gives "R" or "E".
                             string cmd1 = new List<string> { "T", "Y", "G" }[pSmsFormat1.SelectedIndex];
                             string cmd2 = new List<string> {"R", "E"}[pSmsFormat2.SelectedIndex];
                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, cmd1, cmd2));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          rlExpandable.Children.Add(pSmsFormat1,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - Design.DH*3 - 2*Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(pSmsFormat2,
            () => Design.DP,
            () => pSmsFormat1.Y + pSmsFormat1.Height + Design.DP,
            () => rlExpandable.Width - Design.DH*3 - 2*Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - Design.DH*3 + Design.DP,
            () => pSmsFormat1.Y + pSmsFormat1.Height + Design.DP,
            () => Design.DH*3 - 2*Design.DP,
            () => Design.DH);

          break;



        // Picker items run from 1 to 10, so each index is one less than its value.
        case CommandTypes.BlockWorkTime:

          // params
          var pBlockWorkTime = new ExtendedPicker {Title = Command.ParamsNames[0]};

          // select
          for (int i = 1; i <= 10; i++)
          {
            pBlockWorkTime.Items.Add(i.ToString());
          }

          // param
          rlExpandable.Children.Add(pBlockWorkTime,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          // send
          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             if (pBlockWorkTime.SelectedIndex == -1) return;
                             // Adds 1 back before formatting, so index 0 sends 1 and index 9 sends
                             // 10.
                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, pBlockWorkTime.SelectedIndex + 1));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - sSendWidth + Design.DP,
            () => Design.DP,
            () => sSendWidth - 2 * Design.DP,
            () => rlExpandable.Height - 2 * Design.DP);

          break;



        // A mode picker plus an optional time window; the window is appended only when the user
        // has changed at least one time from its full-day default.
        case CommandTypes.MotionSensor:

          // params
          var pMoveMode = new ExtendedPicker {Title = Command.ParamsNames[0]};
          pMoveMode.Items.Add(AppResources.TitleCommandBlockMoveP11);
          pMoveMode.Items.Add(AppResources.TitleCommandBlockMoveP12);
          pMoveMode.Items.Add(AppResources.TitleCommandBlockMoveP13);
          pMoveMode.Items.Add(AppResources.TitleCommandBlockMoveP14);

          // The defaults cover the whole day, 00:00:00 to 23:59:59; the handler compares the
          // pickers against these same values to detect a change.
          TimeSpan tStart = new TimeSpan(0, 0, 0);
          TimeSpan tEnd = new TimeSpan(23, 59, 59);
          var pTimeStart = new ExtendedTimePicker {Time = tStart};
          var pTimeEnd = new ExtendedTimePicker {Time = tEnd};

          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             if (pMoveMode.SelectedIndex == -1) return;
                             // The mode index is the first argument; for example, index 2 fills
                             // CommandFormat with 2.
                             string par = string.Format(Command.CommandFormat, pMoveMode.SelectedIndex);
                             // If either picker differs from its default, the handler appends ";",
                             // the start time, "-" and the end time, each formatted by
                             // GetTimeHHmm. Changing only the end time therefore still sends both
                             // times.
                             if (pTimeStart.Time != tStart || pTimeEnd.Time != tEnd)
                             {
                               par +=
                                 string.Format(";{0}-{1}", pTimeStart.Time.GetTimeHHmm(), pTimeEnd.Time.GetTimeHHmm());
                             }


                             bool res =
                               await HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(), par);
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          // The mode picker takes the first row; the time pickers and the send button share a
          // second row starting at DH + 3*DP.
          rlExpandable.Children.Add(pMoveMode,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - sSendWidth - 2*Design.DP,
            () => Design.DH);

          // The start and end pickers split the width left of the send column into two halves,
          // with gaps of DP.
          rlExpandable.Children.Add(pTimeStart,
            () => Design.DP,
            () => Design.DH + 3*Design.DP,
            () => (rlExpandable.Width - sSendWidth - Design.DP)/2 - Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(pTimeEnd,
            () => (rlExpandable.Width - sSendWidth - Design.DP)/2 + Design.DP,
            () => Design.DH + 3*Design.DP,
            () => (rlExpandable.Width - sSendWidth - Design.DP)/2 - Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - sSendWidth + Design.DP,
            () => Design.DH + 3*Design.DP,
            () => sSendWidth - 2*Design.DP,
            () => Design.DH);

          break;



        // Numeric entry for an interval, which must parse as an int between 30 and 1800 inclusive.
        case CommandTypes.MotionSensorInterval:

          // params
          var pMoveModeInterval = new ExtendedEntry
                                  {
                                    Placeholder = Command.ParamsNames[0],
                                    Keyboard = Keyboard.Numeric
                                  };

          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             // The initial 600 is either replaced by a successful parse or never
                             // used, because a failed parse returns.
                             int i = 600;
                             try
                             {
                               // Convert.ToInt32 throws on empty or non-numeric text, and the
                               // catch turns that into a silent return; null text converts to 0,
                               // which the range check then rejects.
                               i = Convert.ToInt32(pMoveModeInterval.Text);
                             }
                             catch
                             {
                               return;
                             }
                             // Out-of-range values, such as 20 or 2000, are dropped without an
                             // alert; 30 and 1800 themselves are accepted.
                             if (i < 30 || i > 1800) return;
                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, i));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          rlExpandable.Children.Add(pMoveModeInterval,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - sSendWidth + Design.DP,
            () => Design.DP,
            () => sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          break;



        // Free-text USSD entry with a telephone keyboard.
        case CommandTypes.SetUSSD:

          // params
          var pUssd = new ExtendedEntry {Placeholder = Command.ParamsNames[0], Keyboard = Keyboard.Telephone};

          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             // Empty or null text sends nothing.
                             if (string.IsNullOrEmpty(pUssd.Text)) return;
                             // Puts "(" in front of every "*" and "#" before formatting; for
                             // example, "*111#" becomes "(*111(#".
                             string par = pUssd.Text.Replace("*", "(*").Replace("#", "(#");
                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, par));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          rlExpandable.Children.Add(pUssd,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - sSendWidth + Design.DP,
            () => Design.DP,
            () => sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          break;



        // The minimum balance must parse as an int from 1 to 999999.
        case CommandTypes.SetMinBalance:

          // params
          var pUMinBalance = new ExtendedEntry {Placeholder = Command.ParamsNames[0], Keyboard = Keyboard.Numeric};

          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             int i = 30;
                             try
                             {
                               i = Convert.ToInt32(pUMinBalance.Text);
                             }
                             catch
                             {
                               return;
                             }
                             // Values outside the range, such as 0 or 1000000, are ignored without
                             // an alert.
                             if (i < 1 || i > 999999) return;
                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, i));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          rlExpandable.Children.Add(pUMinBalance,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - sSendWidth + Design.DP,
            () => Design.DP,
            () => sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          break;



        // The SOS value must parse as an int from 0 to 59; as with the other numeric entries, bad
        // input is ignored without an alert.
        case CommandTypes.SOS:

          // params
          var pSos = new ExtendedEntry {Placeholder = Command.ParamsNames[0], Keyboard = Keyboard.Numeric};

          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             int i = 10;
                             try
                             {
                               i = Convert.ToInt32(pSos.Text);
                             }
                             catch
                             {
                               return;
                             }
                             // For example, 60 is rejected, while 0 and 59 are accepted.
                             if (i < 0 || i > 59) return;
                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, i));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          rlExpandable.Children.Add(pSos,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - sSendWidth + Design.DP,
            () => Design.DP,
            () => sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          break;



        // Two independent channels, each with a three-option mode picker. Index 0 sends "0", index
        // 2 sends a time of day, and any other index sends a whole number taken from the matching
        // entry.
        case CommandTypes.Snuper:

          // params
          var pSnuper1 = new ExtendedPicker {Title = Command.ParamsNames[0]};
          pSnuper1.Items.Add(AppResources.TitleCommandSnuperP11);
          pSnuper1.Items.Add(AppResources.TitleCommandSnuperP12);
          pSnuper1.Items.Add(AppResources.TitleCommandSnuperP13);

          var pSnuper2 = new ExtendedPicker {Title = Command.ParamsNames[1]};
          pSnuper2.Items.Add(AppResources.TitleCommandSnuperP21);
          pSnuper2.Items.Add(AppResources.TitleCommandSnuperP22);
          pSnuper2.Items.Add(AppResources.TitleCommandSnuperP23);

          // Both numeric entries use the same placeholder text, TitleCommandSnuperP222.
          var pSnuperP12 = new ExtendedEntry
                           {Placeholder = AppResources.TitleCommandSnuperP222, Keyboard = Keyboard.Numeric};

          var pSnuperP22 = new ExtendedEntry
                           {Placeholder = AppResources.TitleCommandSnuperP222, Keyboard = Keyboard.Numeric};

          // Both time pickers start at 16:30.
          var pTimeP1 = new ExtendedTimePicker {Time = new TimeSpan(16, 30, 0)};
          var pTimeP2 = new ExtendedTimePicker {Time = new TimeSpan(16, 30, 0)};

          // Shows the number entry only for index 1 and the time picker only for index 2. Both
          // controls share one screen slot, so after a selection at most one of them is visible.
          pSnuper1.SelectedIndexChanged += (s, e) =>
                                           {
                                             pSnuperP12.IsVisible = pSnuper1.SelectedIndex == 1;
                                             pTimeP1.IsVisible = pSnuper1.SelectedIndex == 2;
                                           };

          pSnuper2.SelectedIndexChanged += (s, e) =>
                                           {
                                             pSnuperP22.IsVisible = pSnuper2.SelectedIndex == 1;
                                             pTimeP2.IsVisible = pSnuper2.SelectedIndex == 2;
                                           };

          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             // Nothing is sent when both channels are set to index 0.
                             if (pSnuper1.SelectedIndex == 0 && pSnuper2.SelectedIndex == 0) return;


                             string cmd1 = "";
                             string cmd2 = "";


                             // off
                             if (pSnuper1.SelectedIndex == 0)
                             {

                               // Index 0 sends "0" for this channel.
                               cmd1 = "0";
                             }

                             // timer
                             else if (pSnuper1.SelectedIndex == 2)
                             {
                               // Index 2 sends the picker's time, as formatted by GetTimeHHmm.
                               cmd1 = pTimeP1.Time.GetTimeHHmm();
                             }

                             // interval
                             else
                             {
                               // Any other index, including -1 when no mode is chosen, reads the
                               // entry. Blank text, non-numeric text or a value outside 0 to 240
                               // drops the whole send silently; for example, "15" gives cmd1 =
                               // "15".
                               int i;

                               try
                               {
                                 if (string.IsNullOrWhiteSpace(pSnuperP12.Text)) return;
                                 i = Convert.ToInt32(pSnuperP12.Text);
                                 if (i < 0 || i > 240) return;

                                 cmd1 = i.ToString();
                               }
                               catch
                               {
                                 return;
                               }
                             }



                             // off
                             if (pSnuper2.SelectedIndex == 0)
                             {
                               // The second channel follows the same three rules, using pSnuper2,
                               // pTimeP2 and pSnuperP22.
                               cmd2 = "0";
                             }

                             // timer
                             else if (pSnuper2.SelectedIndex == 2)
                             {
                               cmd2 = pTimeP2.Time.GetTimeHHmm();
                             }

                             // interval
                             else
                             {
                               int i;

                               try
                               {
                                 if (string.IsNullOrWhiteSpace(pSnuperP22.Text)) return;
                                 i = Convert.ToInt32(pSnuperP22.Text);
                                 if (i < 0 || i > 240) return;

                                 cmd2 = i.ToString();
                               }
                               catch
                               {
                                 return;
                               }
                             }


                             // The channel codes fill placeholders 0 and 1. For example, with the
                             // first channel off and the second set to a time, the arguments are
                             // "0" and the GetTimeHHmm text of that time.
                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, cmd1, cmd2));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };



          // Each mode picker takes the left half of a row, and its entry and time picker are
          // stacked in the same right-half slot; the first channel is in row one, the second
          // starts at DH + 3*DP.
          rlExpandable.Children.Add(pSnuper1,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width/2 - 2*Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(pSnuperP12,
            () => rlExpandable.Width/2 + Design.DP,
            () => Design.DP,
            () => rlExpandable.Width/2 - 2*Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(pTimeP1,
            () => rlExpandable.Width/2 + Design.DP,
            () => Design.DP,
            () => rlExpandable.Width/2 - 2*Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(pSnuper2,
            () => Design.DP,
            () => Design.DH + 3*Design.DP,
            () => rlExpandable.Width/2 - 2*Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(pSnuperP22,
            () => rlExpandable.Width/2 + Design.DP,
            () => Design.DH + 3*Design.DP,
            () => rlExpandable.Width/2 - 2*Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(pTimeP2,
            () => rlExpandable.Width/2 + Design.DP,
            () => Design.DH + 3*Design.DP,
            () => rlExpandable.Width/2 - 2*Design.DP,
            () => Design.DH);

          // The send button sits in a third row starting at DH*2 + DP*5.
          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - sSendWidth + Design.DP,
            () => Design.DH*2 + Design.DP*5,
            () => sSendWidth - 2*Design.DP,
            () => Design.DH);

          break;



        // The odometer value is entered as a number and sent multiplied by 1000; for example, "12"
        // sends 12000.
        case CommandTypes.Odometr:

          // params
          var pOdometr = new ExtendedEntry {Placeholder = Command.ParamsNames[0], Keyboard = Keyboard.Numeric};

          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             // Declared as long, so the multiplication by 1000 is done in 64-bit
                             // arithmetic; a large int value times 1000 would not fit in 32 bits.
                             long i = 1000;
                             try
                             {
                               // Text that is non-numeric or outside the int range throws, and the
                               // click is ignored.
                               i = Convert.ToInt32(pOdometr.Text);
                             }
                             catch
                             {
                               return;
                             }
                             // Zero and negative values are dropped without an alert.
                             if (i < 1 || i > 4294967294) return;
                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, 1000*i));
                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          rlExpandable.Children.Add(pOdometr,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - sSendWidth + Design.DP,
            () => Design.DP,
            () => sSendWidth - 2*Design.DP,
            () => rlExpandable.Height - 2*Design.DP);

          break;



        // Machine hours take two numeric entries, hours and minutes, laid out like BlockDataMode
        // with the send button beside the second row.
        case CommandTypes.MachineHours:

          // params
          var pMachineHoursH = new ExtendedEntry {Placeholder = Command.ParamsNames[0], Keyboard = Keyboard.Numeric};
          var pMachineHoursM = new ExtendedEntry {Placeholder = Command.ParamsNames[1], Keyboard = Keyboard.Numeric};

          bSend.Clicked += async (s, e) =>
                           {
                             if (ProgramData.CurrUser.IsDemo)
                             {
                               await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                                 AppResources.TitleDemoFail, "OK");
                               return;
                             }

                             // These initial values are either replaced by the parse or never
                             // used, because the catch returns.
                             int h = 12;
                             int m = 59;

                             // Both entries are parsed in one try block, so a bad minute value
                             // also discards a valid hour value.
                             try
                             {
                               h = Convert.ToInt32(pMachineHoursH.Text);
                               m = Convert.ToInt32(pMachineHoursM.Text);
                             }
                             catch
                             {
                               return;
                             }

                             // Hours must be 1 to 99999 and minutes 0 to 59; for example, 120
                             // hours and 30 minutes fill the format with 120 and 30.
                             if (h < 1 || h > 99999) return;
                             if (m < 0 || m > 59) return;

                             bool res =
                               await
                                 HttpRest.SendCommand(ProgramData.SelectedUnit.Id.ToString(),
                                   string.Format(Command.CommandFormat, h, m));

                             await ProgramData.PMap.DisplayAlert(AppResources.TitleCommands,
                               res ? AppResources.TitleCommandSended : AppResources.TitleCommandSendFaild, "OK");
                           };

          rlExpandable.Children.Add(pMachineHoursH,
            () => Design.DP,
            () => Design.DP,
            () => rlExpandable.Width - Design.DH*3 - 2*Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(pMachineHoursM,
            () => Design.DP,
            () => pMachineHoursH.Y + pMachineHoursH.Height + Design.DP,
            () => rlExpandable.Width - Design.DH*3 - 2*Design.DP,
            () => Design.DH);

          rlExpandable.Children.Add(bSend,
            () => rlExpandable.Width - Design.DH*3 + Design.DP,
            () => pMachineHoursH.Y + pMachineHoursH.Height + Design.DP,
            () => Design.DH*3 - 2*Design.DP,
            () => Design.DH);

          break;
      }

      // The title label fills the header block, which is DH tall.
      rlBlock.Children.Add(lCommand,
        () => 0,
        () => 0,
        () => rlBlock.Width,
        () => rlBlock.Height);

      // The background spans the whole card, with a corner radius of half the header height.
      Children.Add(new RoundedBox
                   {
                     BackgroundColor = Design.UnitBack,
                     CornerRadius = Design.DH/2d
                   },
        () => 0,
        () => 0,
        () => Width,
        () => Height);

      // The header row sits at the top at a fixed height of DH.
      Children.Add(rlBlock,
        () => 0,
        () => 0,
        () => Width,
        () => Design.DH);

      // The panel starts just below the header. Its height is one row of DH + 2*DP per parameter
      // name, with at least one row; three names, for example, give 3*(DH + 2*DP).
      Children.Add(rlExpandable,
        () => 0,
        () => Design.DH,
        () => Width,
        () => (Design.DH + 2*Design.DP)*Math.Max(1, Command.ParamsNames.Count));
    }



    // hide or show controls
    private bool _isControlsCollapsed;
    /// <summary>
    /// Collapsed state of the panel. Every assignment updates the panel's visibility and calls the
    /// main view's UpdateCommands, even when the value has not changed.
    /// </summary>
    public bool IsControlsCollapsed
    {
      get { return _isControlsCollapsed; }
      set
      {
        _isControlsCollapsed = value;

        // commands
        _rlExpandable.IsVisible = !value;
        // Expanded is raised only when opening, after the panel has been made visible and before
        // UpdateCommands runs.
        if (!value)
        {
          // The event is null when it has no subscribers, so it is invoked only when one exists.
          if (Expanded != null)
          {
            Expanded();
          }
        }
        // Runs on both opening and closing, after the visibility change.
        _mainView.UpdateCommands();
      }
    }

    /// <summary>
    /// Raised each time the panel opens, whether through a title tap or through assigning false to
    /// IsControlsCollapsed from outside.
    /// </summary>
    public event OnExpand Expanded;


    // command
    public CommandBase Command;

    // timezones
    private static readonly List<string> TimeZones = new List<string>
                                                     {
                                                       "-13:00",
                                                       "-12:00",
                                                       "-11:00",
                                                       "-10:00",
                                                       "-09:00",
                                                       "-08:00",
                                                       "-07:00",
                                                       "-06:00",
                                                       "-05:00",
                                                       "-04:00",
                                                       "-03:00",
                                                       "-02:00",
                                                       "-01:00",
                                                       "00:00",
                                                       "+01:00",
                                                       "+02:00",
                                                       "+03:00",
                                                       "+04:00",
                                                       "+05:00",
                                                       "+06:00",
                                                       "+07:00",
                                                       "+08:00",
                                                       "+09:00",
                                                       "+10:00",
                                                       "+11:00",
                                                       "+12:00",
                                                       "+13:00"
                                                     };
  }
}
