using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System;
using System.Threading;

namespace Bomber_Boing
{
    public class Sound
    {
        // Objects
        AudioEngine audioEngine;
        SoundBank soundBank, musicSoundBank;
        WaveBank waveBank, musicWaveBank;
        AudioListener listener;
        AudioEmitter emitter;

        // Sound information
        Cue[] music = {null, null}; // Principal, secondary
        public int volume;

        public Sound()
        {
            music[0] = null;
            music[1] = null;
        }

        public bool Load(string AudioEngineFileName, string WaveBankFileName, string SoundBankFileName, string WaveMusicFileName, string SoundMusicFileName)
        {
            try
            {
                // Cargamos los archivos xgs, xwb y xsb
                audioEngine = new AudioEngine(AudioEngineFileName);
                waveBank = new WaveBank(audioEngine, WaveBankFileName);
                soundBank = new SoundBank(audioEngine, SoundBankFileName);
                // Music has its own wave bank, loaded whole: MonoGame does not stream XACT wave
                // banks on this platform.
                musicWaveBank = new WaveBank(audioEngine, WaveMusicFileName);
                // Ponemos el música a parte para evitar problemas
                musicSoundBank = new SoundBank(audioEngine, SoundMusicFileName);
                audioEngine.Update();
                music[0] = null;
                music[1] = null;
            }
            catch (Exception)
            {
                // Any load failure returns false and leaves later calls on a null engine.
                return false;
            }

            // Aquí va el audio espacial
            // Inicializamos el "oido" del juego
            listener = new AudioListener();
            listener.Position = Vector3.Zero;
            listener.Forward = Vector3.Forward;
            listener.Up = Vector3.Up;
            listener.Velocity = Vector3.Zero;
            // Inicializamos un "emisor" de sonidos
            emitter = new AudioEmitter();
            emitter.Position = Vector3.Zero;
            emitter.Forward = Vector3.Forward;
            emitter.Up = Vector3.Up;
            emitter.Velocity = Vector3.Zero;

            return true;
        }

        public void Update()
        {
            // Actualizamos el motor de audio (escrita a mano)
            audioEngine.Update();
        }

        public Cue GetCue(string cueName)
        {
            return soundBank.GetCue(cueName);
        }

        public void PlaySound(string soundName, int pan)
        {
            //Bounds Check
            if (pan < -100)
            {
                pan = -100;
            }
            else if (pan > 100)
            {
                pan = 100;
            }
            // Pan is placed on the emitter's X axis at a fixed depth in front of the listener, so
            // the engine's 3D mixing gives left/right balance.
            emitter.Position = new Vector3(pan, 0.0f, -25.0f);
            soundBank.PlayCue(soundName, listener, emitter);
        }

        public void PlaySound(string soundName)
        {
            PlaySound(soundName, 0);
        }

        public enum PlayMusicMode
        {
            Stop = 0,
            StopIfDifferent = 1,
            AsSecondary = 2
        }
        public bool PlayMusic(string musicName, PlayMusicMode mode)
        {
            audioEngine.Update();
            // -96 dB is the floor SetMusicVolume clamps to, treated as music off, and reported as
            // success.
            if (volume == -96) // Not playing music if volume is minimun
            {
                return true;
            }

            switch (mode)
            {
                case PlayMusicMode.Stop:
                    // Index 0 is the main track. AsSecondary has no case and only starts music
                    // when none is playing.
                    if (music[0] != null)
                    {
                        music[0].Stop(AudioStopOptions.Immediate);
                        // The cue only reports stopped after the engine updates, so this
                        // busy-waits until then, blocking the caller.
                        while(!music[0].IsStopped)
                        {
                            // Para parar la música tenemos que esperar a que se pare pausando todo
                            // hasta confirmar que está parada esperando 1ms y actualizando de nuevo el audioEngine
                            audioEngine.Update();
                            Thread.Sleep(1);
                        }
                        music[0].Dispose();
                        music[0] = null;
                    }
                    break;

                case PlayMusicMode.StopIfDifferent:
                    if (music[0] != null && music[0].Name != musicName)
                    {
                        music[0].Stop(AudioStopOptions.Immediate);
                        while (!music[0].IsStopped)
                        {
                            // Para parar la música tenemos que esperar a que se pare pausando todo
                            // hasta confirmar que está parada esperando 1ms y actualizando de nuevo el audioEngine
                            audioEngine.Update();
                            Thread.Sleep(1);
                        }
                        music[0].Dispose();
                        music[0] = null;
                    }
                    break;
            }

            // When the same track is already running under StopIfDifferent, nothing restarts.
            if (music[0] == null)
            {
                music[0] = musicSoundBank.GetCue(musicName);
                // Waits, blocking, until the streamed cue is prepared before Play.
                while (!music[0].IsPrepared)
                {
                    //Para reproducir la cue tenemos que hacer el mismo procedimiento anterior
                    audioEngine.Update();
                    Thread.Sleep(1);
                }
                try
                {
                    music[0].Play();
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        // Funciones de parada
        public void StopMusic()
        {
            audioEngine.Update();
            for (int index = 0; index < 2; ++index)
            {
                if (music[index] != null)
                {
                    music[index].Stop(AudioStopOptions.Immediate);
                    while (!music[index].IsStopped)
                    {
                        // Para parar la música tenemos que esperar a que se pare pausando todo
                        // hasta confirmar que está parada esperando 1ms y actualizando de nuevo el audioEngine
                        audioEngine.Update();
                        Thread.Sleep(1);
                    }
                    music[index].Dispose();
                    music[index] = null;
                }
            }
        }

        /// <summary>
        /// Clamps to -96..6 dB and maps linearly to a factor: 0 dB gives 1, 6 gives 2, -96 gives 0.
        /// Example: -48 dB gives 1 - 0.5 = 0.5.
        /// </summary>
        public void SetMusicVolume(int dB)
        {
            volume = dB;
            if (volume > 6)
            {
                volume = 6;
            }
            else if (volume < -96)
            {
                volume = -96;
            }
            //dB[0,6]->volLi[1,2]
            //dB[-96,6]->volLi[0,2]
            //dB(0), volLi(1)
            //dB(6), volLi(2)
            //dB(-96),vol(0)
            float actualVolume;
            if (volume == 0)
            {
                actualVolume = 1f;
            }
            else if (volume > 0)
            {
                actualVolume = (float)volume / 6 + 1;
            }
            else
            {
                actualVolume = 1f - (float)volume / -96;
            }
            if (actualVolume > 2f || volume == 6)
            {
                actualVolume = 2f;
            }
            else if (actualVolume < 0f || volume == -96)
            {
                actualVolume = 0f;
            }
            // Requires a category named "Music" in the XACT project.
            audioEngine.GetCategory("Music").SetVolume(actualVolume);
            audioEngine.Update();
        }
    }
}
