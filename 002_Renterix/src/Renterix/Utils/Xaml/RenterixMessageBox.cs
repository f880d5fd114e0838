using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace Renterix.Utils.Xaml
{
    /// <summary>
    /// Which buttons to show in a Renterix message box.
    /// </summary>
    public enum RenterixMessageBoxType
    {
        /// <summary>
        /// Shows an 'Ok' button only.
        /// </summary>
        Ok,
        /// <summary>
        /// Shows 'Ok' and 'Cancel' buttons.
        /// </summary>
        OkCancel,
        /// <summary>
        /// Shows 'Yes' and 'No' buttons.
        /// </summary>
        YesNo
    };

    /// <summary>
    /// Which icon to show in a Renterix message box.
    /// </summary>
    public enum RenterixMessageBoxIcon
    {
        /// <summary>
        /// Indicates that the message is an information message.
        /// </summary>
        Information,
        /// <summary>
        /// Indicates that the message is a warning.
        /// </summary>
        Warning,
        /// <summary>
        /// Indicates that the message is a question.
        /// </summary>
        Question,
        /// <summary>
        /// Indicates that the message is an error.
        /// </summary>
        Error
    };

    /// <summary>
    /// Which button was pressed in a Renterix message box.
    /// </summary>
    public enum RenterixMessageBoxResult
    {
        /// <summary>
        /// Indicates that the 'Ok' button was pressed to close the message box.
        /// </summary>
        Ok,
        /// <summary>
        /// Indicates that the 'Cancel' button was pressed to close the message box.
        /// </summary>
        Cancel,
        /// <summary>
        /// Indicates that the 'Yes' button was pressed to close the message box.
        /// </summary>
        Yes,
        /// <summary>
        /// Indicates that the 'No' button was pressed to close the message box.
        /// </summary>
        No
    };
}
