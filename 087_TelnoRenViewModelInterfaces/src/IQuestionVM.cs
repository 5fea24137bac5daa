using TelnoRen.Model.Interfaces.Messages;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Question VM
    /// </summary>
    public interface IQuestionVM
    {
        /// <summary>
        /// The header text.
        /// </summary>
        string Header { get; set; }

        /// <summary>
        /// The question text.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// The result user clicked.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        MessageBoxResult Result { get; set; }

        /// <summary>
        /// The button type selected.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        MessageBoxButton Buttons { get; }

        /// <summary>
        /// Texts of the buttons (can be empty).
        /// </summary>
        string[] ButtonTexts { get; }

        /// <summary>
        /// Show the question VM as a warning?
        /// </summary>
        bool ShowAsWarning { get; }
    }
}
