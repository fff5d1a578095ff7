/*
 * Window-level view model for WindowBase. It exposes window commands (minimize, maximize or
 * restore, shutdown, log out, dismiss, open URL), the current language, the panel id, and two
 * pop-up slots named top and pop. SetPop fills one slot and raises changes for the mask and
 * interactability properties that derive from both slots. Every SetPopMessage variant, the status
 * setter and the shutdown and logout prompts reach SetPop with a PopUp built by CreatePopUp.
 */
using ECOPES.Entity;
using ECOPES.Record.Common;
using ECOPES.View.CommonControl;
using ECOPES.View.V1LoginAndRegistration;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ECOPES.Record._ViewModel
{
    public class WindowBaseContext : INotifyPropertyChanged
    {
        private readonly WindowBase windowBase;
        private string _panelId = "1";

        public string? shutdownMessageCode { get; set; }
        public string? logoutMessageCode { get; set; }
        public WindowState visibleWindowState => windowBase.WindowState;
        /// <summary>
        /// The mask shows while either slot holds a control and hides only when both are empty.
        /// </summary>
        public Visibility maskVisibility => top == null && pop == null ?
            Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Layer 3 while a top pop-up is shown and 1 otherwise, e.g. a control in pop alone still
        /// gives 1.
        /// </summary>
        public int maskLayer  => top == null ? 1 : 3;
        /// <summary>
        /// Window content takes input only when neither pop-up slot is filled.
        /// </summary>
        public bool interactable => top == null && pop == null;

        /// <summary>
        /// Leaves windowBase null, while the language setter, the window commands and the
        /// dispatcher-based SetPopMessage overloads all dereference it.
        /// </summary>
        public WindowBaseContext() { }
        public WindowBaseContext(WindowBase windowBase)
        {
            this.windowBase = windowBase;
        }

        /// <summary>
        /// Stores the language in Session first, then asks the window to switch its language, and
        /// only then notifies bindings.
        /// </summary>
        public LanguageCode languageCode
        {
            get => Session.languageCode;
            set
            {
                Session.languageCode = value;
                windowBase.SwitchLanguage();
                OnPropertyChanged();
            }
        }

        public ICommand minimizeCommand =>
            new RelayCommand((object _) => windowBase.WindowState = WindowState.Minimized);

        /// <summary>
        /// Toggle window size between maximized and user's defined size
        /// </summary>
        public ICommand maximizeOrRestoreCommand =>
            new RelayCommand((object _) =>
            {
                // Before leaving maximized state, records the current Width and Height in
                // Session.restoredWindowSize.
                if (windowBase.WindowState == WindowState.Maximized)
                {
                    Session.restoredWindowSize = new Size(windowBase.Width, windowBase.Height);
                    windowBase.WindowState = WindowState.Normal;
                }
                else
                {
                    windowBase.WindowState = WindowState.Maximized;
                }
				// WindowState belongs to the window rather than to this class, so the change to
				// visibleWindowState is raised by hand after each toggle.
				OnPropertyChanged(nameof(visibleWindowState));
            });

        /// <summary>
        /// Starts as "1", and every assignment raises a change for binding.
        /// </summary>
        public string panelId
        {
            get => _panelId;
            set
            {
                _panelId = value;
                OnPropertyChanged();
			}
        }

        /// <summary>
        /// Only SetPop assigns top and pop; a control in top raises maskLayer to 3.
        /// </summary>
        public UserControl? top { get; private set; }
        public UserControl? pop { get; private set; }

        /// <summary>
        /// Star-sized dimensions for the pop slot. SetPop updates them only when a non-null control
        /// goes into pop, so top pop-ups and cleared slots keep the last values.
        /// </summary>
        public GridLength popWidth { get; private set; }

        public GridLength popHeight { get; private set; }

        /// <summary>
        /// Write-only shortcut: assigning a (code, extra) pair shows a message in pop whose only
        /// action dismisses it.
        /// </summary>
        public (string code, string? extra) status { 
            set
            {
                SetPopMessage(value, null);
            }
        }

        public ICommand pendingShutdownCommand =>
            new RelayCommand((object _) =>
            {
                // Shows a confirmation in the top slot with the message code falling back to W091
                // when shutdownMessageCode is unset; the first action is ShutdownAction and the
                // second clears the top slot only.
                SetPop(
                    CreatePopUp(
                        (shutdownMessageCode ?? "W091", null),
                        ShutdownAction, (p) => SetPop(null, isTop: true, popWidth: 1.1, popHeight: 1.1)
                    ),
                    isTop: true,
                    popWidth: 1.1,
                    popHeight: 1.1
                );
            });

        /// <summary>
        /// Clears Session, then ends the application; it is static, so both the shutdown prompt and
        /// SetPopShutDownOnly use this same method.
        /// </summary>
        public static void ShutdownAction(object parameter)
        {
            Session.Clear();
            Application.Current.Shutdown();
        }

        public ICommand pendingLogOutCommand =>
            new RelayCommand((object _) =>
            {
                // Same shape as the shutdown prompt, falling back to W092, with LogOutAction as
                // the first action.
                SetPop(
                    CreatePopUp(
                        (logoutMessageCode ?? "W092", null),
                        LogOutAction, (p) => SetPop(null, isTop: true, popWidth: 1.1, popHeight: 1.1)
                    ),
                    isTop: true,
                    popWidth: 1.1,
                    popHeight: 1.1
                );
            });

        /// <summary>
        /// Clears Session before navigating the window to Screen11.
        /// </summary>
        private void LogOutAction(object parameter)
        {
            Session.Clear();
            windowBase.Navigate(new Screen11());
		}

        /// <summary>
        /// Clears only the pop slot, so a top pop-up stays; a new command is created on each read.
        /// </summary>
        public RelayCommand DISMISS => new RelayCommand(
            (object _) => SetPop(null, popWidth: 1.1, popHeight: 1.1)
        );

        /// <summary>
        /// String interpolation turns the parameter into text, so a null parameter is passed to
        /// OpenUrl as an empty string.
        /// </summary>
        public RelayCommand OPEN_URL => new RelayCommand(
            (object p) => ECOPES.Wpf.HyperlinkUtility.OpenUrl($"{p}")
        );

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Fills top when isTop is true and pop otherwise; passing null clears that slot. Changes
        /// are raised after the assignment so bindings read the new state. The size arguments apply
        /// only to a non-null control in pop, e.g. SetPop(x, popWidth: 2, popHeight: 1) sets
        /// popWidth to 2* and popHeight to 1*.
        /// </summary>
        public void SetPop(UserControl userControl, bool isTop = false, double popWidth = 1.1, double popHeight = 1.1)
        {
            if (isTop)
            {
                top = userControl;
            }
            else
            {
                pop = userControl;
            }
            OnPropertyChanged(nameof(interactable));
            OnPropertyChanged(nameof(maskLayer));
            OnPropertyChanged(nameof(maskVisibility));
            OnPropertyChanged(isTop ? nameof(top) : nameof(pop));
            if (!isTop && userControl != null)
            {
                this.popWidth = new GridLength(popWidth, GridUnitType.Star);
                this.popHeight = new GridLength(popHeight, GridUnitType.Star);
                OnPropertyChanged(nameof(this.popWidth));
                OnPropertyChanged(nameof(this.popHeight));
            }
        }

        /// <summary>
        /// With no action, the pop-up's only action dismisses it; with an action, that action comes
        /// first and a dismiss is added second unless isDismissible is false. The PopUp is built on
        /// the calling thread.
        /// </summary>
        public void SetPopMessage((string code, string? extra) status, Action<object>? action, bool isDismissible = true)
        {
            // Dismiss clears only the pop slot, never top.
            var dismiss = new Action<object>((_) =>
            {
                SetPop(null, popWidth: 1.1, popHeight: 1.1);
            });
            Action<object>? firstAction = null;
            Action<object>? secondAction = null;
            if (action == null)
            {
                firstAction = dismiss;
            }
            else
            {
                firstAction = action;
                secondAction = isDismissible ? dismiss : null;
            }
            SetPop(CreatePopUp(status, firstAction, secondAction), popWidth: 1.1, popHeight: 1.1);
        }

        /// <summary>
        /// Picks actions the same way as the overload above, but builds the PopUp inside
        /// Dispatcher.Invoke so its Affirm and Cancel buttons can be relabelled from resource keys.
        /// A Width of NaN makes each button size to its new text.
        /// </summary>
        public void SetPopMessage((string code, string? extra) status, Action<object>? action, bool isDismissible, string confirmTextKey, string? cancelTextKey = null)
        {
            var dismiss = new Action<object>((_) =>
            {
                SetPop(null, popWidth: 1.1, popHeight: 1.1);
            });
            Action<object>? firstAction = null;
            Action<object>? secondAction = null;
            if (action == null)
            {
                firstAction = dismiss;
            }
            else
            {
                firstAction = action;
                secondAction = isDismissible ? dismiss : null;
            }
            PopUp? popUp = null;
            this.windowBase.Dispatcher.Invoke(() =>
            {
                popUp = CreatePopUp(status, firstAction, secondAction);
                popUp.Affirm.SetResourceReference(Button.ContentProperty, confirmTextKey);
                popUp.Affirm.Width = Double.NaN;
                // Without cancelTextKey, Cancel keeps its default label and width.
                if (cancelTextKey != null)
                {
                    popUp.Cancel.SetResourceReference(Button.ContentProperty, cancelTextKey);
                    popUp.Cancel.Width = Double.NaN;
                }
            });
            // Dispatcher.Invoke runs synchronously, so popUp has been assigned by the time it is
            // read here.
            SetPop(popUp!, popWidth: 1.1, popHeight: 1.1);
        }

        /// <summary>
        /// Picks actions the same way as the first SetPopMessage, but creates the PopUp on the
        /// window's dispatcher thread and waits for it before calling SetPop.
        /// </summary>
        public void SetPopMessageOnDispatcher((string code, string? extra) status, Action<object>? action, bool isDismissible = true)
        {
            var dismiss = new Action<object>((_) =>
            {
                SetPop(null, popWidth: 1.1, popHeight: 1.1);
            });
            Action<object>? firstAction = null;
            Action<object>? secondAction = null;
            if (action == null)
            {
                firstAction = dismiss;
            }
            else
            {
                firstAction = action;
                secondAction = isDismissible ? dismiss : null;
            }
            PopUp? popUp = null;
            this.windowBase.Dispatcher.Invoke(() =>
            {
                popUp = CreatePopUp(status, firstAction, secondAction);
            });
            SetPop(popUp!, popWidth: 1.1, popHeight: 1.1);
        }

        /// <summary>
        /// Overload with no extra text, e.g. SetPopMessage("X", null) shows message X with a single
        /// dismiss action.
        /// </summary>
        public void SetPopMessage(string code, Action<object>? action)
        {
            SetPopMessage((code, null), action);
        }

        /// <summary>
        /// Offers ShutdownAction as the only action, with no second action.
        /// </summary>
        public void SetPopShutDownOnly((string code, string? extra) status)
        {
             SetPop(CreatePopUp(status, ShutdownAction, null), popWidth: 1.1, popHeight: 1.1);
        }

        /// <summary>
        /// Wraps the status and both actions in a PopUpRecord that becomes the new PopUp's
        /// DataContext; every pop-up in this class is built through this method.
        /// </summary>
        private static PopUp CreatePopUp((string code, string? extra) status,
            Action<object>? firstAction, Action<object>? secondAction)
        {
            return new PopUp()
            {
                DataContext = new PopUpRecord(status, firstAction, secondAction)
            };
        }
    }
}
