/*
 * Holds an ordered list of scene descriptions for one channel and hands out scene file paths from
 * it. Load replaces the list with a single default full-screen entry, creating the default scene
 * XML under the application folder if it is missing, and remembers the channel and directory so
 * Refresh can repeat it. Next walks the list from a stored cursor and wraps to the start, skipping
 * disabled entries, while Default searches from that same cursor for an enabled full-screen entry
 * whose file exists. Errors in Load are logged rather than thrown, and errors in Next and Default
 * return an empty string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Torrino.Shared.Common;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Video
{
    public class VisualScenes
    {


        /// 	<summary>
        /// Initializes a new instance of the VisualScenes class.
        /// 	</summary>
        public VisualScenes()
        {
            _sceneCollection = new List<VisualSceneProperties>();
        }

        /// 	<summary>
        /// Gets an enumerator for the VisualScenes.
        /// 	</summary>
        /// 	<returns>
        /// 	An enumerator for the VisualScenes
        /// 	</returns>
        public IEnumerator GetEnumerator()
        {
            // Non-generic enumerator, so foreach yields object items that must be cast.
            return _sceneCollection.GetEnumerator();
        }

        public void Add(VisualSceneProperties item)
        {
            _sceneCollection.Add(item);
        }

        public int Count => _sceneCollection.Count;

        /// <summary>
        /// Returns the live list itself, so changes through it affect Next and Default.
        /// </summary>
        public List<VisualSceneProperties> Scenes => _sceneCollection;

        private List<VisualSceneProperties> _sceneCollection;
        /// <summary>
        /// Shared cursor for Next and Default; Load does not reset it.
        /// </summary>
        private int _sceneIndex;
        private int _channel;

        public const string FullScreen = "Full Screen.xml";

        /// <summary>
        /// Directory given to the last Load, reused by Refresh.
        /// </summary>
        string _scenePath = "";

        /// <summary>
        /// Writes the default full-screen scene XML under appPath when no file of that name exists,
        /// and leaves an existing one untouched. It adds no list entry, and an exception from the
        /// writer, such as for a missing folder, reaches the caller.
        /// </summary>
        public void MakeDefault(string appPath)
        {

            var defaultScene = Path.Combine(appPath, Folders.DirScenes, FullScreen);
            if (File.Exists(defaultScene))
            {

            }
            else
            {
                using (var fs = new StreamWriter(defaultScene))
                {
                    fs.WriteLine("<?xml version=\"1.0\"?>");
                    fs.WriteLine("<Scene>");
                    // Two sections, visuals and video, each hold one video control at 0,0 sized
                    // 800 by 600, filling the 800x600 scene.
                    fs.WriteLine("\t<visuals Name=\"Default\" Description=\"Full Screen\" Enabled=\"True\" Duration=\"0\" Width=\"800\" Height=\"600\">");
                    fs.WriteLine("\t\t<visual ControlType=\"video\" ControlName=\"video1\" ControlDescription=\"video1\" LocationX=\"0\" LocationY=\"0\" LocationZ=\"0\" SizeX=\"800\" SizeY=\"600\" BackImage=\"\" RSSURL=\"\" RSSName=\"\" RSSSpeed=\"5\" TypeX=\"video\" Text=\"\" Justify=\"Centre\" Channel=\"0\" Device=\"\" Mute=\"False\" Video=\"\" URL=\"\" Forecolour=\"A=255,R=0,G=0,B=0\" Backcolour=\"A=255,R=0,G=0,B=0\" Font=\"N=Microsoft Sans Serif,S=8.25,B=False\" Motion=\"None\" RotationCentre=\"X=0,Y=0\" RotationAngle=\"0\" Transparent=\"False\" Pitch=\"0.0\" Yaw=\"0.0\" Roll=\"0.0\" MeshFile=\"\" SourceSizeX=\"0\" SourceSizeY=\"0\" AutoResizeFont=\"True\" />");
                    fs.WriteLine("\t</visuals>");
                    fs.WriteLine("\t<video Name=\"Default\" Description=\"Full Screen\" Enabled=\"True\" Duration=\"0\" Width=\"800\" Height=\"600\">");
                    fs.WriteLine("\t\t<visual ControlType=\"video\" ControlName=\"video1\" ControlDescription=\"video1\" LocationX=\"0\" LocationY=\"0\" LocationZ=\"0\" SizeX=\"800\" SizeY=\"600\" BackImage=\"\" RSSURL=\"\" RSSName=\"\" RSSSpeed=\"5\" TypeX=\"video\" Text=\"\" Justify=\"Centre\" Channel=\"0\" Device=\"\" Mute=\"False\" Video=\"\" URL=\"\" Forecolour=\"A=255,R=0,G=0,B=0\" Backcolour=\"A=255,R=0,G=0,B=0\" Font=\"N=Microsoft Sans Serif,S=8.25,B=False\" Motion=\"None\" RotationCentre=\"X=0,Y=0\" RotationAngle=\"0\" Transparent=\"False\" Pitch=\"0.0\" Yaw=\"0.0\" Roll=\"0.0\" MeshFile=\"\" SourceSizeX=\"0\" SourceSizeY=\"0\" AutoResizeFont=\"True\" />");
                    fs.WriteLine("\t</video>");
                    fs.WriteLine("</Scene>");
                }

            }
        }

        /// <summary>
        /// Resets the list to the single default entry. The file is checked under the startup
        /// folder while the entry's path is built from sceneDirectory, so they name the same file
        /// only when sceneDirectory is that scenes folder.
        /// </summary>
        public void Load(int channelIndex, string sceneDirectory)
        {
            try
            {
                _channel = channelIndex;
                _scenePath = sceneDirectory;

                // A new list object rather than Clear, so a list obtained earlier from Scenes
                // keeps its old entries.
                _sceneCollection = new List<VisualSceneProperties>(); // clear the list

                var defaultScene = Path.Combine(Application.StartupPath, Folders.DirScenes, FullScreen);
                if (!File.Exists(defaultScene))
                {
                    // If writing fails, the catch logs it and no default entry is added, which
                    // leaves the list empty.
                    using (var fs = new StreamWriter(defaultScene))
                    {
                        fs.WriteLine("<?xml version=\"1.0\"?>");
                        fs.WriteLine("<Scene>");
                        fs.WriteLine("\t<visuals Name=\"Default\" Description=\"Full Screen\" Enabled=\"True\" Duration=\"0\" Width=\"800\" Height=\"600\">");
                        fs.WriteLine("\t\t<visual ControlType=\"video\" ControlName=\"video1\" ControlDescription=\"video1\" LocationX=\"0\" LocationY=\"0\" LocationZ=\"0\" SizeX=\"800\" SizeY=\"600\" BackImage=\"\" RSSURL=\"\" RSSName=\"\" RSSSpeed=\"5\" TypeX=\"video\" Text=\"\" Justify=\"Centre\" Channel=\"0\" Device=\"\" Mute=\"False\" Video=\"\" URL=\"\" Forecolour=\"A=255,R=0,G=0,B=0\" Backcolour=\"A=255,R=0,G=0,B=0\" Font=\"N=Microsoft Sans Serif,S=8.25,B=False\" Motion=\"None\" RotationCentre=\"X=0,Y=0\" RotationAngle=\"0\" Transparent=\"False\" Pitch=\"0.0\" Yaw=\"0.0\" Roll=\"0.0\" MeshFile=\"\" SourceSizeX=\"0\" SourceSizeY=\"0\" AutoResizeFont=\"True\" />");
                        fs.WriteLine("\t</visuals>");
                        fs.WriteLine("\t<video Name=\"Default\" Description=\"Full Screen\" Enabled=\"True\" Duration=\"0\" Width=\"800\" Height=\"600\">");
                        fs.WriteLine("\t\t<visual ControlType=\"video\" ControlName=\"video1\" ControlDescription=\"video1\" LocationX=\"0\" LocationY=\"0\" LocationZ=\"0\" SizeX=\"800\" SizeY=\"600\" BackImage=\"\" RSSURL=\"\" RSSName=\"\" RSSSpeed=\"5\" TypeX=\"video\" Text=\"\" Justify=\"Centre\" Channel=\"0\" Device=\"\" Mute=\"False\" Video=\"\" URL=\"\" Forecolour=\"A=255,R=0,G=0,B=0\" Backcolour=\"A=255,R=0,G=0,B=0\" Font=\"N=Microsoft Sans Serif,S=8.25,B=False\" Motion=\"None\" RotationCentre=\"X=0,Y=0\" RotationAngle=\"0\" Transparent=\"False\" Pitch=\"0.0\" Yaw=\"0.0\" Roll=\"0.0\" MeshFile=\"\" SourceSizeX=\"0\" SourceSizeY=\"0\" AutoResizeFont=\"True\" />");
                        fs.WriteLine("\t</video>");
                        fs.WriteLine("</Scene>");
                    }

                }
                var scene = new VisualSceneProperties();
                // Joined with a backslash, so the path is Windows style; Default compares only its
                // file-name part.
                scene.Filename = sceneDirectory + "\\" + FullScreen;
                scene.Name = "Default";
                scene.Description = "Full Screen";
                scene.Enabled = true;
                scene.Duration = 0;
                scene.Size = new Size(800, 600);
                Add(scene);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }




        /// <summary>
        /// Returns the first entry from the cursor onward that is enabled, named exactly like
        /// FullScreen (ordinal, case-sensitive) and present on disk, or an empty string. Entries
        /// before the cursor are not checked.
        /// </summary>
        public string Default()
        {
            try
            {
                var index = _sceneIndex;
                VisualSceneProperties scene;

                while (index < _sceneCollection.Count)
                {
                    scene = _sceneCollection[index];
                    if (!scene.Enabled)
                    {
                        index++;
                        continue;
                    }
                    if (Path.GetFileName(scene.Filename) != FullScreen)
                    {
                        index++;
                        continue;
                    }
                    if (File.Exists(scene.Filename))
                        return scene.Filename;
                    index++;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return "";
            }

        }

        /// <summary>
        /// Advances the cursor and returns the first enabled entry at or after it, wrapping to the
        /// start when none is found; the cursor is not moved to the entry returned. Example with A
        /// enabled, B disabled, C enabled and cursor 0: the cursor becomes 1 and C is returned; the
        /// next call makes it 2 and returns C again; the one after makes it 3, finds nothing,
        /// resets to 0 and returns A.
        /// </summary>
        public string Next()
        {
            try
            {
                _sceneIndex++;
                var rValue = "";
                // The cursor may equal Count here; the first scan then finds nothing and the wrap
                // below takes over.
                if (_sceneIndex > _sceneCollection.Count)
                {
                    _sceneIndex = 0;
                }

                for(var i = _sceneIndex; i < _sceneCollection.Count; i++)
                {
                    var scene2 = _sceneCollection[i];
                    if (!scene2.Enabled)
                        continue;
                    return scene2.Filename;
                }

                _sceneIndex = 0;
                // rValue is still empty here, so this second scan from 0 always runs.
                if(rValue == "")
                {
                    for (var i = _sceneIndex; i < _sceneCollection.Count; i++)
                    {
                        var scene2 = _sceneCollection[i];
                        if (!scene2.Enabled)
                            continue;
                        return scene2.Filename ;
                    }
                }

                // Reached only when no entry is enabled: the first entry is returned anyway, and
                // an empty list throws, which the catch turns into an empty string.
                _sceneIndex = 0;
                var scene = _sceneCollection[_sceneIndex];
                return scene.Filename;


            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return "";
            }

        }

        /// <summary>
        /// Reloads with the last channel and directory; before any Load these are 0 and an empty
        /// string.
        /// </summary>
        public void Refresh()
        {
            Load(_channel, _scenePath);
        }


    }
}
