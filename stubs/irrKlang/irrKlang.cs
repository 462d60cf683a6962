// Stand-in for the irrKlang sound engine, which drives the sound card. Written from its caller
// GDF.Sounds: nothing is heard; the engine keeps the sounds it is playing so they can be read back.
using System.Collections.Generic;

namespace IrrKlang
{
    /// <summary>
    /// Starts sounds and holds the ones that are playing.
    /// </summary>
    public class ISoundEngine
    {
        /// <summary>The sounds started and not yet stopped, oldest first.</summary>
        public List<ISound> Sounds { get; } = new List<ISound>();

        /// <summary>
        /// Starts the file, looping or once, paused or not, and returns its sound.
        /// </summary>
        public ISound Play2D(string soundFileName, bool playLooped, bool startPaused)
        {
            ISound s = new ISound(this, soundFileName, playLooped) { Paused = startPaused };
            Sounds.Add(s);
            return s;
        }
    }

    /// <summary>
    /// One sound started by the engine.
    /// </summary>
    public class ISound
    {
        private readonly ISoundEngine gdf_engine;

        internal ISound(ISoundEngine engine, string fileName, bool looped) { gdf_engine = engine; FileName = fileName; Looped = looped; }

        /// <summary>The file it plays.</summary>
        public string FileName { get; }
        /// <summary>Whether it loops.</summary>
        public bool Looped { get; }
        /// <summary>Volume, 1 is full.</summary>
        public float Volume { get; set; } = 1;
        /// <summary>Whether it is paused.</summary>
        public bool Paused { get; set; }

        /// <summary>Ends the sound; the engine lets it go.</summary>
        public void Stop()
        {
            gdf_engine.Sounds.Remove(this);
        }

        /// <summary>Ends the sound, as Stop does.</summary>
        public void Dispose() { Stop(); }
    }
}
