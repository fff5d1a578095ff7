/*
 * Shared small types for the record layer: a message-code prefix, two value structs with
 * integer/boolean and two-language string fields, and an ICommand that forwards Execute to a
 * supplied delegate.
 */
namespace ECOPES.Record.Common {
    using System;

    /// <summary>
    /// Message codes are resource keys; validation attributes compose them from this prefix.
    /// </summary>
    public static class Messenger {

        public const string E_CODE = "E";
    }

    public struct Basic {

        public int intValue { get; private set; }

        public bool boolValue { get; private set; }
    }

    public struct LanguageString {

        public string Tc { get; set; }

        public string En { get; set; }
    }

    public sealed class RelayCommand : System.Windows.Input.ICommand {

        private readonly System.Action<object> execute;

        /// <summary>
        /// Subscriptions are accepted and discarded, so CanExecuteChanged is never raised; with
        /// CanExecute always true, a bound control stays enabled.
        /// </summary>
        event EventHandler System.Windows.Input.ICommand.CanExecuteChanged {
            add { }
            remove { }
        }

        public void Execute(object parameter) {
            this.execute(parameter);
        }

        public bool CanExecute(object parameter) {
            return true;
        }

        public RelayCommand(System.Action<object> execute) {
            this.execute = execute ?? throw new System.ArgumentNullException("Action `execute` cannot be null");
        }
    }
}
