using System.Linq;
using System.Xml.Linq;

namespace DorriRo_SDK.Models
{
    /// <summary>
    /// A scene of the story XML: &lt;scene name=".." character=".."&gt; with its layers, or a &lt;cutscene&gt;
    /// that nobody records.
    /// </summary>
    public class Scene
    {
        public Story Story { get; private set; }
        public int ID { get; private set; }
        public string Name { get; set; }
        /// <summary>
        /// The character who speaks in the scene; null when none is named.
        /// </summary>
        public Character MainCharacter { get; set; }
        public bool IsCutScene { get; set; }
        /// <summary>
        /// The scene's element, from which its layout is built.
        /// </summary>
        public XElement Node { get; private set; }

        public Scene(Story story, int id)
        {
            Story = story;
            ID = id;
            Name = "";
        }

        public void LoadFromNode(XElement xScene, Story story)
        {
            Node = xScene;
            Name = (string)xScene.Attribute("name") ?? "";
            var characterName = (string)xScene.Attribute("character");
            MainCharacter = story.Characters.FirstOrDefault(c => c.Name == characterName);
        }

        public void LoadCutScene(XElement xScene, Story story)
        {
            LoadFromNode(xScene, story);
            IsCutScene = true;
        }
    }
}
