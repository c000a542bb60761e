/*
 * Lists the stories stored in a folder. Each .xml file, matched case-insensitively, that has a
 * .png of the same name beside it becomes a Story named after the file, and LoadXML loads it
 * before it is added. XML files without that image are skipped, and subfolders are not searched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorriRo_SDK.Models;

namespace DorriRo_SDK
{
    public class StoriesLoader
    {
        public List<Story> GetStories(string path)
        {
            var stories = new List<Story>();

            var files = Directory.GetFiles(path);
            foreach (var file in files)
            {
                if (Path.GetExtension(file).ToLower() == ".xml")
                {
                    var thumbFile = Path.ChangeExtension(file, ".png");
                    if (File.Exists(thumbFile))
                    {
                        var story = new Story();
                        story.ThumbFile = thumbFile;
                        story.FileName = file;

                        story.FileID = Path.GetFileNameWithoutExtension(file);
                        story.Name = story.FileID;

                        story.LoadXML();
                        
                        stories.Add(story);
                    }
                }
            }

            return stories;
        }
    }
}
