using System.Windows.Controls;
using DorriRo_SDK.Models;

namespace DorriRo_3.Views.Controls
{
    /// <summary>
    /// Shows who speaks in the selected scene: the main character's picture and name.
    /// </summary>
    public class SpeakerModelControl : UserControl
    {
        private Image imgSpeaker = new Image() { Height = 64 };
        private TextBlock txtSpeaker = new TextBlock() { FontSize = 24, VerticalAlignment = System.Windows.VerticalAlignment.Center };

        public SpeakerModelControl()
        {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            panel.Children.Add(imgSpeaker);
            panel.Children.Add(txtSpeaker);
            Content = panel;
        }

        public void SetSceneContent(Scene scene)
        {
            // A cut scene has no speaker.
            Character speaker = scene.MainCharacter;
            txtSpeaker.Text = speaker != null ? speaker.Name : "";
            imgSpeaker.Source = speaker != null && speaker.AutoImage != null ? speaker.AutoImage.Image : null;
        }
    }
}
