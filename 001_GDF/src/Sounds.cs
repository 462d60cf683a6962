/*
 * Plays one-shot and looping sounds from Data/Sounds through one lazily created IrrKlang engine.
 * Loops live in a dictionary keyed by a system name. Each loop is wrapped in a DistanceSound that
 * starts paused, gets its first volume, and is then unpaused. gdf_Update must run once per frame
 * to advance fades and recompute distance-based volumes. Every play call first passes checkFile,
 * and adding a loop under a name already in use does nothing.
 */
using System;
using System.Collections.Generic;
using Urho;
using IrrKlang;

namespace GDF
{
    public class Sounds
    {
        /// <summary>
        /// Prefix for every path passed to the engine and to checkFile, so file names are relative
        /// to it.
        /// </summary>
        public static string SoundsFolder = "Data/Sounds/";

        private ISoundEngine soundEngine;

        /// <summary>
        /// The key is the caller's system name; the short AddSoundLoop overloads use the file name
        /// as the key, so one file can loop only once under that name.
        /// </summary>
        private Dictionary<string, DistanceSound> loopingSounds = new Dictionary<string, DistanceSound>();

        protected Sounds()
        {
            soundEngine = new ISoundEngine();
        }

        private static Sounds instance;
        /// <summary>
        /// Created on first access. Every static method goes through this instance, so the engine
        /// and the loop dictionary are shared process-wide.
        /// </summary>
        public static Sounds gdf_Player
        {
            get
            {
                if (instance == null)
                {
                    instance = new Sounds();
                }
                return instance;
            }
        }

        /// <summary>
        /// Each loop advances its fade by one step and recomputes its volume; fade lengths are
        /// therefore counted in calls to this method.
        /// </summary>
        public void gdf_Update()
        {
            foreach(DistanceSound s in loopingSounds.Values)
            {
                s.Update();
            }
        }

        /// <summary>
        /// The loop is stopped and disposed before it is removed; an unknown name is ignored.
        /// </summary>
        public static void RemoveSoundLoop(string name)
        {
            if (gdf_Player.loopingSounds.ContainsKey(name))
            {
                gdf_Player.loopingSounds[name].Dispose();
                gdf_Player.loopingSounds.Remove(name);
            }
        }

        /// <summary>
        /// A loop at a constant volume. If systemName is already in use, nothing changes, not even
        /// the existing loop's volume.
        /// </summary>
        public static void AddSoundLoop(string systemName, string filename, float volume = 1)
        {
            checkFile(filename);

            if (!gdf_Player.loopingSounds.ContainsKey(systemName))
            {
                // Play2D is called with looping and start-paused set, so the sound stays silent
                // until DistanceSound sets its volume and unpauses it.
                DistanceSound s = new DistanceSound(gdf_Player.soundEngine.Play2D(SoundsFolder + filename, true, true), volume);
                gdf_Player.loopingSounds.Add(systemName, s);
            }
        }
        public static void AddSoundLoop(string filename, float volume = 1)
        {
            AddSoundLoop(filename, filename, volume);
        }


        /// <summary>
        /// The volume follows the distance between player and listener; the loop starts at volume 0
        /// and becomes audible on the next gdf_Update.
        /// </summary>
        public static void AddSoundLoop(string systemName, string filename, Instance player, Instance listener, float maxDistance = 25f)
        {
            checkFile(filename);

            if (!gdf_Player.loopingSounds.ContainsKey(systemName))
            {
                DistanceSound s = new DistanceSound(gdf_Player.soundEngine.Play2D(SoundsFolder + filename, true, true), player, listener, maxDistance);
                gdf_Player.loopingSounds.Add(systemName, s);
            }
        }

        public static void AddSoundLoop(string filename, Instance player, Instance listener, float maxDistance = 25f)
        {
            AddSoundLoop(filename, filename, player, listener, maxDistance);
        }

        /// <summary>
        /// The volume follows the distance from the listener to the nearest instance of the given
        /// type, rechecked on every update.
        /// </summary>
        public static void AddSoundLoop(string systemName, string filename, System.Type nearestPlayer, Instance listener, float maxDistance = 25f)
        {
            checkFile(filename);

            if (!gdf_Player.loopingSounds.ContainsKey(systemName))
            {
                DistanceSound s = new DistanceSound(gdf_Player.soundEngine.Play2D(SoundsFolder + filename, true, true), nearestPlayer, listener, maxDistance);
                gdf_Player.loopingSounds.Add(systemName, s);
            }
        }
        public static void AddSoundLoop(string filename, System.Type nearestPlayer, Instance listener, float maxDistance = 25f)
        {
            AddSoundLoop(filename, filename, nearestPlayer, listener, maxDistance);
        }

        public static void Play(string filename, float volume = 1)
        {
            checkFile(filename);

            // Starts paused so the volume is applied before the first sample plays; the engine
            // keeps the sound until it ends.
            ISound s = gdf_Player.soundEngine.Play2D(SoundsFolder + filename, false, true);
            s.Volume = volume;
            s.Paused = false;
        }

        /// <summary>
        /// Linear falloff with maxDistanceToInstance 25: at distance 10 the volume is (25-10)/25 =
        /// 0.6, and at 30 the value -0.2 is clamped to 0.
        /// </summary>
        public static void Play(string filename, Vector3 origin, Vector3 listener, float maxDistanceToInstance = 25)
        {
            checkFile(filename);

            float d = Methods._3D_DistanceBetweenPoints(origin, listener);
            float v = Math.Max(0, (maxDistanceToInstance - d) / maxDistanceToInstance);
            Play(filename, v);
        }

        /// <summary>
        /// Sets BaseVolume, which a running fade changes further. For distance loops the output is
        /// BaseVolume*2 times the falloff, so 0.5 means full volume up close.
        /// </summary>
        public static void SetSoundLoopBaseVolume(string name, float volume)
        {
            if (gdf_Player.loopingSounds.ContainsKey(name))
            {
                gdf_Player.loopingSounds[name].BaseVolume = volume;
            }
        }
        /// <summary>
        /// BaseVolume drops by 1/frames per gdf_Update: with frames 50 it falls 0.02 per frame,
        /// from 1 to 0 in 50 updates.
        /// </summary>
        public static void FadeOutSoundLoop(string name, int frames)
        {
            if (gdf_Player.loopingSounds.ContainsKey(name))
            {
                gdf_Player.loopingSounds[name].FadeOut(frames);
            }
        }
        public static void FadeInSoundLoop(string name, int frames)
        {
            if (gdf_Player.loopingSounds.ContainsKey(name))
            {
                gdf_Player.loopingSounds[name].FadeIn(frames);
            }
        }

        public static bool SoundLoopExists(string name)
        {
            return gdf_Player.loopingSounds.ContainsKey(name);
        }

        /// <summary>
        /// The file must exist before its extension is checked; ToLower makes the .ogg/.wav check
        /// case-insensitive.
        /// </summary>
        private static void checkFile(string filename)
        {
            Methods.ThrowExceptionWhenFileNotExists(SoundsFolder + filename);

            if (!filename.ToLower().EndsWith(".ogg") && !filename.ToLower().EndsWith(".wav"))
            {
                throw new Exception("Dit bestandstype wordt niet ondersteund. Gebruik .WAV of .OGG");
            }
        }

        /// <summary>
        /// One looping sound plus its volume rule: constant, following a fixed instance, or
        /// following the nearest instance of a type.
        /// </summary>
        private class DistanceSound
        {
            public ISound Sound;
            private Instance player;
            private Instance listener;

            private Type nearestPlayerType;
            /// <summary>
            /// Stays 0 for constant-volume loops, which makes updateVolume use BaseVolume
            /// unchanged.
            /// </summary>
            float maxDistance;

            public bool IsFading => fading != 0;
            public float BaseVolume = 0.5f;

            /// <summary>
            /// 1 fades in, -1 fades out, and 0 means no fade; fadingFrames is the number of updates
            /// a full 0-to-1 sweep takes.
            /// </summary>
            int fading = 0;
            float fadingFrames = 0;

            public DistanceSound(ISound sound, Instance player, Instance listener, float maxDistance)
            {
                this.Sound = sound;
                this.player = player;
                this.listener = listener;
                this.maxDistance = maxDistance;

                // Distance loops start silent; the first Update sets their real volume.
                this.Sound.Volume = 0;
                this.Sound.Paused = false;
            }

            public DistanceSound(ISound sound, float volume)
            {
                this.Sound = sound;
                this.Sound.Volume = volume;
                this.Sound.Paused = false;
                // BaseVolume takes the requested volume so later Updates keep the loop at that
                // level.
                this.BaseVolume = volume;
            }

            public DistanceSound(ISound sound, Type nearestPlayer, Instance listener, float maxDistance)
            {
                this.Sound = sound;
                this.nearestPlayerType = nearestPlayer;
                this.listener = listener;
                this.maxDistance = maxDistance;

                this.Sound.Volume = 0;
                this.Sound.Paused = false;
            }


            private void updateVolume(float distance)
            {
                // Only the constant-volume constructor leaves maxDistance at 0.
                if(maxDistance == 0)
                {
                    Sound.Volume = BaseVolume;
                }
                else
                {
                    // At distance 0 with BaseVolume 0.5 this gives 1; at maxDistance or farther, or
                    // with BaseVolume 0, it gives 0.
                    Sound.Volume = BaseVolume * 2 * (Math.Max(0, maxDistance - distance) / maxDistance);
                }
            }

            public void FadeIn(int frames)
            {
                this.fading = 1;
                this.fadingFrames = frames;
            }
            public void FadeOut(int frames)
            {
                this.fading = -1;
                this.fadingFrames = frames;
            }

            /// <summary>
            /// The fade step runs before the volume is recomputed, so the new BaseVolume is heard
            /// in the same frame. A fade stops only on the update after crossing its bound: with a
            /// step of 0.3 from 0.5 it goes 0.8, then 1.1, then stops.
            /// </summary>
            public void Update()
            {
                if (fading == 1)
                {
                    if (BaseVolume >= 1)
                    {
                        fading = 0;
                    }
                    else BaseVolume += 1 / fadingFrames;
                }
                if (fading == -1)
                {
                    if (BaseVolume <= 0)
                    {
                        fading = 0;
                    }
                    else BaseVolume -= 1 / fadingFrames;
                }

                // With no listener, or a listener that left the room, distance 0 is used. Constant
                // loops have no listener, so they always take this branch and play at BaseVolume.
                if (listener == null || !Game.CurrentRoom.InstanceExists(listener.Id))
                {
                    updateVolume(0);
                }
                else if (player != null)
                {
                    // If the followed instance no longer exists, the volume stays at its last
                    // value.
                    if (Game.CurrentRoom.InstanceExists(player.Id)) updateVolume(Methods._3D_DistanceBetweenPoints(player.Position, listener.Position));
                }
                else if (nearestPlayerType != null)
                {
                    // If no instance of the type exists, dist stays at float.MaxValue, the falloff
                    // clamps to 0, and the loop is silent.
                    float dist = float.MaxValue;
                    foreach (Instance p in Game.CurrentRoom.GetInstancesByType(nearestPlayerType, true))
                    {
                        float d = Methods._3D_DistanceBetweenPoints(listener.Position, p.Position);
                        if (d < dist) dist = d;
                    }
                    updateVolume(dist);
                }


            }

            public void Dispose()
            {
                // The sound is stopped before its engine object is released.
                this.Sound.Stop();
                this.Sound.Dispose();
            }
        }
    }
}
