/*
 * Holds the state that every level and game object shares: the current level, the camera, the
 * player position, the random generator, the detail level, the gamepad buttons and the race
 * counters with their points. Project creates one instance once the device exists; its
 * constructor reads the stored settings, starts DirectSound and makes the main menu the current
 * level. Each frame and each key are handed on to that level.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Microsoft.DirectX;

namespace IxveNix
{
    /// <summary>
    /// Key callback of the levels; down is true on key down and false on key up.
    /// </summary>
    public delegate void KeyEvent(KeyEventArgs key, bool down);

    public class RENRINEX_Game
    {
        public static RENRINEX_BaseLevel CurrentLevel;
        public static Matrix ViewMatrix = Matrix.Identity;
        public static Vector3 CamPos;
        public static Vector3 CamTarget;
        public static Vector3 CamUp = new Vector3(0f, 1f, 0f);
        public static Vector3 PlayerPos;
        public static Random Rand = new Random();

        /// <summary>
        /// The decimal separator of the current culture; the animation files write '.', which is
        /// replaced by this before parsing.
        /// </summary>
        public static char KOMMA
        {
            get { return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]; }
        }

        /// <summary>
        /// Detail level from 0.1 to 1.0; scales stars, streaks and background asteroids.
        /// </summary>
        public static float DETAILMULT = 1.0f;
        /// <summary>
        /// Gamepad buttons for brake, accelerate and afterburner; every other button fires.
        /// </summary>
        public static int DECBTN = 0;
        public static int INCBTN = 1;
        public static int AFTBTN = 2;

        public static int hitGates = 0;
        public static int missedGates = 0;
        public static int hitAsteroids = 0;
        public static int collidedAsteroids = 0;
        public static int numSymbols = 0;

        public static int hitGatesPoints = 150;
        public static int missedGatesPoints = 50;
        public static int hitAsteroidsPoints = 250;
        public static int collidedAsteroidsPoints = 200;
        public static int numSymbolsPoints = 500;

        /// <summary>
        /// The settings file sits beside the highscore file.
        /// </summary>
        private static String configPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/renrinex_game_config.csv";
        }

        public RENRINEX_Game()
        {
            // A missing or unreadable file keeps the defaults; values are only taken when the
            // whole line reads.
            try
            {
                using (StreamReader sr = new StreamReader(configPath()))
                {
                    string[] parts = sr.ReadLine().Split(';');
                    float detail = Convert.ToSingle(parts[0], CultureInfo.InvariantCulture);
                    int dec = Convert.ToInt32(parts[1]);
                    int inc = Convert.ToInt32(parts[2]);
                    int aft = Convert.ToInt32(parts[3]);
                    DETAILMULT = detail;
                    DECBTN = dec;
                    INCBTN = inc;
                    AFTBTN = aft;
                }
            }
            catch
            {
            }

            // Every Sound is built on the device that this creates.
            Sound.Initialize();

            CurrentLevel = new RENRINEX_MainMenu();
        }

        /// <summary>
        /// Writes the detail level and the three gamepad buttons as one semicolon-separated line.
        /// </summary>
        public static void storeConfig()
        {
            using (StreamWriter sw = new StreamWriter(configPath(), false))
            {
                sw.Write(DETAILMULT.ToString(CultureInfo.InvariantCulture));
                sw.Write(";");
                sw.Write(DECBTN);
                sw.Write(";");
                sw.Write(INCBTN);
                sw.Write(";");
                sw.WriteLine(AFTBTN);
            }
        }

        public void keyHandler(KeyEventArgs key, bool down)
        {
            CurrentLevel.keyHandler(key, down);
        }

        public void update(float elapsedTime)
        {
            CurrentLevel.update(elapsedTime);
        }

        public void render()
        {
            CurrentLevel.render();
        }
    }
}
