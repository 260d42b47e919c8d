using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX.DirectInput;

namespace IxveNix
{
    /// <summary>
    /// the main menu of the game with the selection 
    /// of the only game level the explore beta will have
    /// </summary>
    class RENRINEX_MainMenu : RENRINEX_BaseLevel
    {
        /// <summary>
        /// enumeration of all possible main menu items
        /// </summary>
        private enum MENUITEMS
        {
            START,
            SETTINGS,
            HIGHSCORE,
            HELP,
            EXIT,
            BACK,
            DETAIL,
            GAMEPAD
        }

        /// <summary>
        /// enumeration of all possible main menu screens
        /// </summary>
        private enum MENUSCREENS
        {
            EMPTY,
            BASE,
            SETTINGS,
            HIGHSCORE,
            HELP,
            EXIT
        }

        /// <summary>
        /// the logo object for this level
        /// </summary>
        private RENRINEX_MenuLogo mLogo;

        /// <summary>
        /// nice transitional curves used to make all those transitions nice and smooth
        /// </summary>
        private RENRINEX_Animation mCurves;

        /// <summary>
        /// the current screen we're in
        /// </summary>
        private MENUSCREENS mCurrentScreen;

        /// <summary>
        /// the currently selected menu item
        /// </summary>
        private MENUITEMS mSelectedItem;

        /// <summary>
        /// the primitive with the background images of the data streams 
        /// </summary>
        private VertexBuffer mBGImage;

        /// <summary>
        /// the primitive with moving highscore images
        /// </summary>
        private VertexBuffer mDataImage;

        /// <summary>
        /// the primitive with the nova logo in the corner of the screen
        /// </summary>
        private VertexBuffer mNovaLogo;

        /// <summary>
        /// the primitive for the "back" menu item
        /// </summary>
        private VertexBuffer mBackItem;

        /// <summary>
        /// the primitive for the "start" menu item
        /// </summary>
        private VertexBuffer mStartItem;

        /// <summary>
        /// the primitive for the "highscore" menu item
        /// </summary>
        private VertexBuffer mHighscoreItem;

        /// <summary>
        /// the primitive for the "settings" menu item
        /// </summary>
        private VertexBuffer mSettingsItem;

        /// <summary>
        /// the primitive for the "help" menu item
        /// </summary>
        private VertexBuffer mHelpItem;

        /// <summary>
        /// the primitive for the "exit" menu item
        /// </summary>
        private VertexBuffer mExitItem;

        /// <summary>
        /// the texture atlas for the whole main menu text
        /// </summary>
        private Texture mMainMenuTex;

        /// <summary>
        /// the whole texture needed for the highscore and help screen datastreams
        /// </summary>
        private Texture mDataTex;

        /// <summary>
        /// the color of the background image, faded in during the intro
        /// </summary>
        private System.Drawing.Color mBGColor;

        /// <summary>
        /// the sound object for the intro sound at the start of the menu
        /// </summary>
        private Music mIntroSound;

        /// <summary>
        /// the first index of the highscore list
        /// </summary>
        private int mFirstScoreIndex = 0;

        /// <summary>
        /// the hud for this level
        /// </summary>
        private RENRINEX_Hud mHud;

        /// <summary>
        /// flag to describe if we're currently facing a pressed gamepad button
        /// </summary>
        private bool mPadPressed = false;

        /// <summary>
        /// the config state of the menu. this is used for query for configuring the gamepad
        /// </summary>
        private int mConfigState = 0;

        /// <summary>
        /// counter of the update calls
        /// </summary>
        private int updateCounter;

        /// <summary>
        /// constructor that starts the menu and the menu animations
        /// </summary>
        public RENRINEX_MainMenu()
            : base()
        {
            resetEverything();

            mLogo = new RENRINEX_MenuLogo(new Vector3(0, 0, 0));

            mCurves = new RENRINEX_Animation("curves");

            initializeSounds();

            initializeGraphics();

            loadHighscores();

            switchTo(MENUSCREENS.BASE);
            mIntroSound.Play();
        }

        /// <summary>
        /// method to load the highscores from the harddrive
        /// and to sort them
        /// </summary>
        private void loadHighscores()
        {
            /// we're loading in the applicationdata dir because of its
            /// internet user independent save location
            String path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The file sits in the common application data folder, so every user account on the
            // machine reads the same highscore list.
            path += "/renrinex_game_highscore.csv";

            /// a new list for later ordering
            List<RENRINEX_HighscoreInfo> rawList = new List<RENRINEX_HighscoreInfo>();
            // A missing or unreadable file lands in the empty catch, and the menu then starts with
            // an empty highscore list instead of failing.
            try
            {
                /// try to read the highscore file
                using (System.IO.StreamReader sr = new System.IO.StreamReader(path))
                {
                    String line;
                    
                    /// read line for line
                    while ((line = sr.ReadLine()) != null)
                    {
                        /// create a new highscore info from the given line in the file
                        RENRINEX_HighscoreInfo readHighscore = new RENRINEX_HighscoreInfo(line);

                        /// if the highscore has been created with a name the save the highscore
                        if (!String.IsNullOrEmpty(readHighscore.mName))
                        {
                            // Lines that produce an empty name are dropped, so blank or malformed
                            // lines never reach the list.
                            rawList.Add(readHighscore);
                        }
                    }
                }

            }
            catch
            {
            }

            /// order the highscore list
            int maxScore = 0;
            // Selection sort: each pass moves the highest remaining score from rawList to
            // mHighscoreList, which leaves mHighscoreList in descending order.
            int maxScoreIndex = -1;
            while (rawList.Count > 0)
            {
                // Starting below every score means zero and negative scores are ranked too, and a
                // pass always takes one element, so the loop always ends.
                maxScoreIndex = rawList.Count - 1;
                maxScore = int.MinValue;
                for (int i = 0; i < rawList.Count; i++)
                {
                    // The strict comparison keeps the earliest entry among equal scores, so ties
                    // stay in file order.
                    if (rawList[i].mScore > maxScore)
                    {
                        maxScore = rawList[i].mScore;
                        maxScoreIndex = i;
                    }
                }
                // mHighscoreList is only ever appended to here, and the constructor calls this
                // once, so the list does not grow again later.
                mHighscoreList.Add(rawList[maxScoreIndex]);
                rawList.RemoveAt(maxScoreIndex);
            }
        }

        /// the highscore list object
        private List<RENRINEX_HighscoreInfo> mHighscoreList = new List<RENRINEX_HighscoreInfo>();

        /// <summary>
        /// method to switch to a given menu screen
        /// </summary>
        /// <param name="screen">the screen to switch to</param>
        private void switchTo(MENUSCREENS screen)
        {
            switch (screen)
            {
                case MENUSCREENS.BASE:
                    // Every case first copies the current positions into the *Start fields and
                    // then sets new targets, so update() blends from wherever the items are now.
                    // Skipping the copy would make items jump.
                    mStartPosStart = mStartPos;
                    mBackPosStart = mBackPos;
                    mHelpPosStart = mHelpPos;
                    mHighscorePosStart = mHighscorePos;
                    mExitPosStart = mExitPos;
                    mSettingsPosStart = mSettingsPos;
                    mBGImagePosStart = mBGImagePos;
                    // Targets for the base screen: all five items in a column 25 units apart, and
                    // the back button raised out of view.
                    mBackPos.Y = -30;
                    mStartPos.X = 25;
                    mStartPos.Y = 20;
                    mHighscorePos.X = 25;
                    mHighscorePos.Y = 45;
                    mHelpPos.X = 25;
                    mHelpPos.Y = 70;
                    mSettingsPos.X = 25;
                    mSettingsPos.Y = 95;
                    mExitPos.X = 25;
                    mExitPos.Y = 120;
                    // mNovaPos.Y acts as an on/off flag for the corner logo (1 shown, 0 hidden);
                    // updateLogo compares it with mNovaPosStart.Y to decide whether to slide it.
                    mNovaPos.Y = 1;
                    mBGImagePos.X = 0;
                    mCurrentScreen = MENUSCREENS.BASE;
                    // During the intro the logo is kept away from the menu; updateIntro selects
                    // START itself once the intro ends.
                    if(!mIntro)
                        selectItem(MENUITEMS.START);
                    // Resetting the time to 0 restarts the blend, so the new targets are reached
                    // after mTransitionLength seconds.
                    mTransitionTime = 0;
                    break;
                case MENUSCREENS.HIGHSCORE:
                    // The highscore and settings screens share one texture and differ only in
                    // which half is shown, chosen by mDataImageTop.
                    mDataTex = mLevelTexHolder.getTexture("mainmenu_screens.jpg");
                    mDataImageTop = true;
                    mNovaPosStart = mNovaPos;
                    mStartPosStart = mStartPos;
                    mBackPosStart = mBackPos;
                    mHelpPosStart = mHelpPos;
                    mHighscorePosStart = mHighscorePos;
                    mExitPosStart = mExitPos;
                    mSettingsPosStart = mSettingsPos;
                    mBGImagePosStart = mBGImagePos;
                    // The other base items move to -250 to leave the screen, and only the chosen
                    // item rises to Y = 20 to act as the title.
                    mBackPos.X = 900;
                    mBackPos.Y = 20;
                    mStartPos.X = -250;
                    mSettingsPos.X = -250;
                    mExitPos.X = -250;
                    mHelpPos.X = -250;
                    // At 1034 the background frame moves right, and the data image, drawn directly
                    // left of it, slides onto the screen.
                    mBGImagePos.X = 1034;
                    mHighscorePos.Y = 20;
                    mTransitionTime = 0;
                    mCurrentScreen = MENUSCREENS.HIGHSCORE;
                    selectItem(MENUITEMS.BACK);
                    // The highscore scroll is driven by mTransitionTime, which was reset above, so
                    // the list always starts scrolling from its beginning.
                    mFirstScoreIndex = 0;
                    break;
                case MENUSCREENS.HELP:
                    // Help uses a separate texture, and its top half is shown.
                    mDataTex = mLevelTexHolder.getTexture("mainmenu_screens2.jpg");
                    mDataImageTop = true;
                    mNovaPosStart = mNovaPos;
                    mStartPosStart = mStartPos;
                    mBackPosStart = mBackPos;
                    mHelpPosStart = mHelpPos;
                    mHighscorePosStart = mHighscorePos;
                    mExitPosStart = mExitPos;
                    mSettingsPosStart = mSettingsPos;
                    mBGImagePosStart = mBGImagePos;
                    mBackPos.X = 900;
                    mBackPos.Y = 20;
                    mStartPos.X = -250;
                    mHighscorePos.X = -250;
                    mSettingsPos.X = -250;
                    mExitPos.X = -250;
                    mBGImagePos.X = 1034;
                    mHelpPos.Y = 20;
                    mTransitionTime = 0;
                    mCurrentScreen = MENUSCREENS.HELP;
                    selectItem(MENUITEMS.BACK);
                    break;
                case MENUSCREENS.SETTINGS:
                    mNovaPosStart = mNovaPos;
                    mDataTex = mLevelTexHolder.getTexture("mainmenu_screens.jpg");
                    // The settings screen shows the bottom half of the shared screen texture.
                    mDataImageTop = false;
                    mStartPosStart = mStartPos;
                    mBackPosStart = mBackPos;
                    mHelpPosStart = mHelpPos;
                    mHighscorePosStart = mHighscorePos;
                    mExitPosStart = mExitPos;
                    mSettingsPosStart = mSettingsPos;
                    mBGImagePosStart = mBGImagePos;
                    mBackPos.X = 900;
                    mBackPos.Y = 20;
                    mStartPos.X = -250;
                    mHighscorePos.X = -250;
                    mHelpPos.X = -250;
                    mExitPos.X = -250;
                    mBGImagePos.X = 1034;
                    mSettingsPos.Y = 20;
                    mTransitionTime = 0;
                    mCurrentScreen = MENUSCREENS.SETTINGS;
                    selectItem(MENUITEMS.BACK);
                    break;
            }
        }

        /// <summary>
        /// method to jump to the prev menu item
        /// jumping following definitions start,
        /// highscore, help, settings, exit, start
        /// </summary>
        private void prevItem()
        {
            // Screens other than BASE and SETTINGS have only the back item, so up and down do
            // nothing there.
            switch(mCurrentScreen)
            {
                case MENUSCREENS.BASE:
                    if (mSelectedItem == MENUITEMS.START)
                        selectItem(MENUITEMS.EXIT);
                    else if (mSelectedItem == MENUITEMS.HIGHSCORE)
                        selectItem(MENUITEMS.START);
                    else if (mSelectedItem == MENUITEMS.HELP)
                        selectItem(MENUITEMS.HIGHSCORE);
                    else if (mSelectedItem == MENUITEMS.SETTINGS)
                        selectItem(MENUITEMS.HELP);
                    else if (mSelectedItem == MENUITEMS.EXIT)
                        selectItem(MENUITEMS.SETTINGS);
                    break;
                case MENUSCREENS.SETTINGS:
                    // GAMEPAD is part of the cycle only while a joystick is present; without one
                    // the settings cycle is DETAIL and BACK.
                    if(mSelectedItem == MENUITEMS.DETAIL)
                        selectItem(MENUITEMS.BACK);
                    else if(mSelectedItem == MENUITEMS.GAMEPAD)
                        selectItem(MENUITEMS.DETAIL);
                    else if(mSelectedItem == MENUITEMS.BACK)
                        if (Project.Joystick != null)
                            selectItem(MENUITEMS.GAMEPAD);
                        else
                            selectItem(MENUITEMS.DETAIL);
                    break;
            }
        }

        /// <summary>
        /// method to jump to the next menu item
        /// jumping following definitions start,
        /// highscore, help, settings, exit, start
        /// </summary>
        private void nextItem()
        {
            // Same order as prevItem, in reverse; both must be changed together to keep the cycles
            // mirrored.
            switch (mCurrentScreen)
            {
                case MENUSCREENS.BASE:
                    if (mSelectedItem == MENUITEMS.START)
                        selectItem(MENUITEMS.HIGHSCORE);
                    else if (mSelectedItem == MENUITEMS.HIGHSCORE)
                        selectItem(MENUITEMS.HELP);
                    else if (mSelectedItem == MENUITEMS.HELP)
                        selectItem(MENUITEMS.SETTINGS);
                    else if (mSelectedItem == MENUITEMS.SETTINGS)
                        selectItem(MENUITEMS.EXIT);
                    else if (mSelectedItem == MENUITEMS.EXIT)
                        selectItem(MENUITEMS.START);
                    break;
                case MENUSCREENS.SETTINGS:
                    // Skips GAMEPAD when Project.Joystick is null, matching prevItem.
                    if (mSelectedItem == MENUITEMS.DETAIL)
                        if (Project.Joystick != null)
                            selectItem(MENUITEMS.GAMEPAD);
                        else
                            selectItem(MENUITEMS.BACK);
                    else if (mSelectedItem == MENUITEMS.GAMEPAD)
                        selectItem(MENUITEMS.BACK);
                    else if (mSelectedItem == MENUITEMS.BACK)
                        selectItem(MENUITEMS.DETAIL);
                    break;
            }

        }

        /// <summary>
        /// method to initialize all the graphics of this level
        /// </summary>
        protected override void initializeGraphics()
        {
            // The mesh is registered here before loadGraphics runs, so the holder loads it
            // together with the textures below.
            mLevelMeshHolder.addMesh("renrinex_logo_main.x");

            // This hud is used only to draw text and numbers, for the highscore list and the
            // gamepad prompts.
            mHud = new RENRINEX_Hud(null, null);

            mLevelBackground = new RENRINEX_Background_Image("red.png");

            /// the primitives for all menu items
            mBackItem = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 4, Project.MyDevice, 0, CustomVertex.TransformedTextured.Format, Pool.Managed);
            // Each item is a four-vertex screen-space quad drawn as a triangle fan. Positions are
            // written each frame in update(), and texture coordinates are written in reset().
            mStartItem = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 4, Project.MyDevice, 0, CustomVertex.TransformedTextured.Format, Pool.Managed);
            mHighscoreItem = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 4, Project.MyDevice, 0, CustomVertex.TransformedTextured.Format, Pool.Managed);
            mSettingsItem = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 4, Project.MyDevice, 0, CustomVertex.TransformedTextured.Format, Pool.Managed);
            mHelpItem = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 4, Project.MyDevice, 0, CustomVertex.TransformedTextured.Format, Pool.Managed);
            mExitItem = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 4, Project.MyDevice, 0, CustomVertex.TransformedTextured.Format, Pool.Managed);

            /// the primitives for the images and the corner logo
            mBGImage = new VertexBuffer(typeof(CustomVertex.TransformedColoredTextured), 4, Project.MyDevice, 0, CustomVertex.TransformedColoredTextured.Format, Pool.Managed);
            mDataImage = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 4, Project.MyDevice, 0, CustomVertex.TransformedTextured.Format, Pool.Managed);
            // The corner logo uses six vertices: a fan of four triangles that extends a strip to
            // the left edge of the screen.
            mNovaLogo = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 6, Project.MyDevice, 0, CustomVertex.TransformedTextured.Format, Pool.Managed);

            /// the textures of the menu
            mLevelTexHolder.addTexture("mainmenu.png");
            // Both screen textures are registered here, because switchTo only looks them up by
            // name.
            mLevelTexHolder.addTexture("mainmenu_screens.jpg");
            mLevelTexHolder.addTexture("mainmenu_screens2.jpg");

            // Textures have to be loaded before getTexture can return the menu atlas.
            loadGraphics();

            mMainMenuTex = mLevelTexHolder.getTexture("mainmenu.png");
        }

        /// <summary>
        /// method to initialize all the sounds of this level
        /// </summary>
        protected override void initializeSounds()
        {
            // The intro and the start and select sounds are Music objects; only the short move
            // sound goes through the level sound holder.
            mIntroSound = new Music("menue_intro.mp3");

            mLevelSoundHolder.addSound("menue_move.wav");
            mMenuMove = mLevelSoundHolder.getSound("menue_move.wav");

            mMenuStart = new Music("menue_start.mp3");
            mMenuSelect = new Music("menue_select.mp3");
        }

        /// a logo sound modified for this project
        private Music mMenuSelect;

        /// a "shooting" sound with some electronic style into it
        private Sound mMenuMove;

        /// a game intro like sound to promote the game start from the menu
        private Music mMenuStart;

        /// <summary>
        /// initialization method for selecting the current menu item
        /// </summary>
        /// <param name="item">the item to select</param>
        private void selectItem(MENUITEMS item)
        {
            // relAspectMult is the window aspect ratio divided by 4:3, so the logo keeps its place
            // beside the items on wider windows. At 1920x1080 it is 1.7778 / 1.3333 = 1.333, and
            // the START logo sits at X = -60 * 1.333 = -80.
            float relAspectMult = (float)Project.CurrentWindowWidth / Project.CurrentWindowHeight;
            relAspectMult /= 1.3333334f;
            // Any selection cancels a gamepad configuration in progress, so moving the cursor
            // restarts the button query at state 0.
            mConfigState = 0;
            switch (item)
            {
                case MENUITEMS.START:
                    mLogo.scale = 0.1f;
                    mLogo.position.X = -60 * relAspectMult;
                    mLogo.position.Y = 67.5f;
                    break;
                case MENUITEMS.HIGHSCORE:
                    mLogo.scale = 0.1f;
                    mLogo.position.X = -60 * relAspectMult;
                    // Each step down the list is 5 world units, scaled by the aspect ratio; this
                    // matches the 25-unit spacing of the items set in switchTo.
                    mLogo.position.Y = 67.5f - 5 * relAspectMult;
                    break;
                case MENUITEMS.HELP:
                    mLogo.scale = 0.1f;
                    mLogo.position.X = -60 * relAspectMult;
                    mLogo.position.Y = 67.5f - 10 * relAspectMult;
                    break;
                case MENUITEMS.SETTINGS:
                    mLogo.scale = 0.1f;
                    mLogo.position.X = -60 * relAspectMult;
                    mLogo.position.Y = 67.5f - 15 * relAspectMult;
                    break;
                case MENUITEMS.EXIT:
                    mLogo.scale = 0.1f;
                    mLogo.position.X = -60 * relAspectMult;
                    mLogo.position.Y = 67.5f - 20 * relAspectMult;
                    break;
                case MENUITEMS.BACK:
                    mLogo.scale = 0.1f;
                    mLogo.position.X = 70 * relAspectMult;
                    mLogo.position.Y = 67.5f;
                    break;
                case MENUITEMS.DETAIL:
                    mLogo.scale = 0.1f;
                    // The logo X follows the detail level: DETAILMULT from 0.1 to 1.0 maps to -20
                    // + 7 up to -20 + 70 (before aspect correction), so it works as a slider
                    // handle.
                    mLogo.position.X = -20 + 70 * RENRINEX_Game.DETAILMULT * relAspectMult;
                    mLogo.position.Y = 15;
                    // Selecting DETAIL or GAMEPAD saves the configuration. The left and right
                    // detail handlers call selectItem after each change, so every step is stored.
                    RENRINEX_Game.storeConfig();
                    break;
                case MENUITEMS.GAMEPAD:
                    mLogo.scale = 0.1f;
                    mLogo.position.X = 60 * relAspectMult;
                    mLogo.position.Y = -8;
                    RENRINEX_Game.storeConfig();
                    break;
            }
            mSelectedItem = item;
            // The move sound plays on every selection, including the ones that reset() and the
            // detail slider trigger.
            mMenuMove.Play();
        }

        /// <summary>
        /// method to reset all the stuff in this level to fit a new window dimension
        /// </summary>
        public override void reset()
        {
            /// reset the lights
            resetLights();

            /// reset the camera to look from the front
            resetCamera();

            // The background is reset before the quads, which get zeroed positions here and are
            // placed on the next update.
            mLevelBackground.reset(Project.CurrentWindowWidth, Project.CurrentWindowHeight);

            /// just store the fake "back" button from the left corner till the selection is from full screen
            CustomVertex.TransformedTextured[] backVerts = (CustomVertex.TransformedTextured[])mBackItem.Lock(0, 0);
            backVerts[0].Position = new Vector4(0, 0, 150, 1);
            backVerts[1].Position = new Vector4(0, 0, 150, 1);
            backVerts[2].Position = new Vector4(0, 0, 150, 1);
            backVerts[3].Position = new Vector4(0, 0, 150, 1);
            backVerts[0].Tu = 0;
            // The item labels are stacked in the atlas at rows of about 41 to 43 pixels, between
            // 511 and 762, each 223 pixels wide. A new label needs its own free row range.
            backVerts[0].Tv = 721 / 1024.0f;
            backVerts[1].Tu = 223 / 1024.0f;
            backVerts[1].Tv = 721 / 1024.0f;
            backVerts[2].Tu = 223 / 1024.0f;
            backVerts[2].Tv = 762 / 1024.0f;
            backVerts[3].Tu = 0;
            backVerts[3].Tv = 762 / 1024.0f;
            mBackItem.Unlock();

            /// and the start button
            CustomVertex.TransformedTextured[] startVerts = (CustomVertex.TransformedTextured[])mStartItem.Lock(0, 0);
            startVerts[0].Position = new Vector4(0, 0, 150, 1);
            startVerts[1].Position = new Vector4(0, 0, 150, 1);
            startVerts[2].Position = new Vector4(0, 0, 150, 1);
            startVerts[3].Position = new Vector4(0, 0, 150, 1);
            startVerts[0].Tu = 0;
            startVerts[0].Tv = 511 / 1024.0f;
            startVerts[1].Tu = 223 / 1024.0f;
            startVerts[1].Tv = 511 / 1024.0f;
            startVerts[2].Tu = 223 / 1024.0f;
            startVerts[2].Tv = 552 / 1024.0f;
            startVerts[3].Tu = 0;
            startVerts[3].Tv = 552 / 1024.0f;
            mStartItem.Unlock();

            /// back settings button
            CustomVertex.TransformedTextured[] settingsVerts = (CustomVertex.TransformedTextured[])mSettingsItem.Lock(0, 0);
            settingsVerts[0].Position = new Vector4(0, 0, 150, 1);
            settingsVerts[1].Position = new Vector4(0, 0, 150, 1);
            settingsVerts[2].Position = new Vector4(0, 0, 150, 1);
            settingsVerts[3].Position = new Vector4(0, 0, 150, 1);
            settingsVerts[0].Tu = 0;
            settingsVerts[0].Tv = 552 / 1024.0f;
            settingsVerts[1].Tu = 223 / 1024.0f;
            settingsVerts[1].Tv = 552 / 1024.0f;
            settingsVerts[2].Tu = 223 / 1024.0f;
            settingsVerts[2].Tv = 595 / 1024.0f;
            settingsVerts[3].Tu = 0;
            settingsVerts[3].Tv = 595 / 1024.0f;
            mSettingsItem.Unlock();

            /// highscore button
            CustomVertex.TransformedTextured[] highscoreVerts = (CustomVertex.TransformedTextured[])mHighscoreItem.Lock(0, 0);
            highscoreVerts[0].Position = new Vector4(0, 0, 150, 1);
            highscoreVerts[1].Position = new Vector4(0, 0, 150, 1);
            highscoreVerts[2].Position = new Vector4(0, 0, 150, 1);
            highscoreVerts[3].Position = new Vector4(0, 0, 150, 1);
            highscoreVerts[0].Tu = 0;
            highscoreVerts[0].Tv = 595 / 1024.0f;
            highscoreVerts[1].Tu = 223 / 1024.0f;
            highscoreVerts[1].Tv = 595 / 1024.0f;
            highscoreVerts[2].Tu = 223 / 1024.0f;
            highscoreVerts[2].Tv = 637 / 1024.0f;
            highscoreVerts[3].Tu = 0;
            highscoreVerts[3].Tv = 637 / 1024.0f;
            mHighscoreItem.Unlock();

            /// help button
            CustomVertex.TransformedTextured[] helpVerts = (CustomVertex.TransformedTextured[])mHelpItem.Lock(0, 0);
            helpVerts[0].Position = new Vector4(0, 0, 150, 1);
            helpVerts[1].Position = new Vector4(0, 0, 150, 1);
            helpVerts[2].Position = new Vector4(0, 0, 150, 1);
            helpVerts[3].Position = new Vector4(0, 0, 150, 1);
            helpVerts[0].Tu = 0;
            helpVerts[0].Tv = 637 / 1024.0f;
            helpVerts[1].Tu = 223 / 1024.0f;
            helpVerts[1].Tv = 637 / 1024.0f;
            helpVerts[2].Tu = 223 / 1024.0f;
            helpVerts[2].Tv = 679 / 1024.0f;
            helpVerts[3].Tu = 0;
            helpVerts[3].Tv = 679 / 1024.0f;
            mHelpItem.Unlock();

            /// exit game button
            CustomVertex.TransformedTextured[] exitVerts = (CustomVertex.TransformedTextured[])mExitItem.Lock(0, 0);
            exitVerts[0].Position = new Vector4(0, 0, 150, 1);
            exitVerts[1].Position = new Vector4(0, 0, 150, 1);
            exitVerts[2].Position = new Vector4(0, 0, 150, 1);
            exitVerts[3].Position = new Vector4(0, 0, 150, 1);
            exitVerts[0].Tu = 0;
            exitVerts[0].Tv = 679 / 1024.0f;
            exitVerts[1].Tu = 223 / 1024.0f;
            exitVerts[1].Tv = 679 / 1024.0f;
            exitVerts[2].Tu = 223 / 1024.0f;
            exitVerts[2].Tv = 721 / 1024.0f;
            exitVerts[3].Tu = 0;
            exitVerts[3].Tv = 721 / 1024.0f;
            mExitItem.Unlock();

            /// the corner bottom right logo
            CustomVertex.TransformedTextured[] novaVerts = (CustomVertex.TransformedTextured[])mNovaLogo.Lock(0, 0);
            novaVerts[0].Position = new Vector4(0, 0, 150, 1);
            novaVerts[1].Position = new Vector4(0, 0, 150, 1);
            novaVerts[2].Position = new Vector4(0, 0, 150, 1);
            novaVerts[3].Position = new Vector4(0, 0, 150, 1);
            novaVerts[4].Position = new Vector4(0, 0, 150, 1);
            novaVerts[5].Position = new Vector4(0, 0, 150, 1);
            // The logo takes the atlas region from 669 to 1024 horizontally and 868 to 1024
            // vertically. Vertices 4 and 5 stretch the strip at 547 across to the left screen
            // edge.
            novaVerts[0].Tu = 669 / 1024.0f;
            novaVerts[0].Tv = 868 / 1024.0f;
            novaVerts[1].Tu = 1;
            novaVerts[1].Tv = 868 / 1024.0f;
            novaVerts[2].Tu = 1;
            novaVerts[2].Tv = 1;
            novaVerts[3].Tu = 669 / 1024.0f;
            novaVerts[3].Tv = 1;
            novaVerts[4].Tu = 547 / 1024.0f;
            novaVerts[4].Tv = 1;
            novaVerts[5].Tu = 547 / 1024.0f;
            novaVerts[5].Tv = 868 / 1024.0f;
            mNovaLogo.Unlock();

            /// the data image with all highscores or help
            CustomVertex.TransformedTextured[] dataVerts = (CustomVertex.TransformedTextured[])mDataImage.Lock(0, 0);
            // Texture coordinates for the data image are set each frame in updateImages, because
            // they depend on mDataImageTop.
            dataVerts[0].Position = new Vector4(0, 0, 150, 1);
            dataVerts[1].Position = new Vector4(0, 0, 150, 1);
            dataVerts[2].Position = new Vector4(0, 0, 150, 1);
            dataVerts[3].Position = new Vector4(0, 0, 150, 1);
            mDataImage.Unlock();

            /// and the image frame around the data image
            CustomVertex.TransformedColoredTextured[] frameVerts = (CustomVertex.TransformedColoredTextured[])mBGImage.Lock(0, 0);
            frameVerts[0].Position = new Vector4(0, 0, 150, 1);
            frameVerts[1].Position = new Vector4(0, 0, 150, 1);
            frameVerts[2].Position = new Vector4(0, 0, 150, 1);
            frameVerts[3].Position = new Vector4(0, 0, 150, 1);
            frameVerts[0].Tu = 0;
            frameVerts[0].Tv = 0;
            frameVerts[1].Tu = 1;
            frameVerts[1].Tv = 0;
            frameVerts[2].Tu = 1;
            // The frame shows the top half of the menu atlas.
            frameVerts[2].Tv = 0.5f;
            frameVerts[3].Tu = 0;
            frameVerts[3].Tv = 0.5f;
            mBGImage.Unlock();

            /// the logo itself
            mLogo.reset();

            /// and finally reset the hud
            mHud.reset(Project.CurrentWindowWidth, Project.CurrentWindowHeight);

            // Reselecting recomputes the logo position for the new window aspect. During the intro
            // this is skipped so the logo stays where the intro placed it.
            if (!mIntro)
            {
                selectItem(mSelectedItem);
            }
        }

        /// <summary>
        /// method to reset the lights of this level
        /// </summary>
        private static void resetLights()
        {
            // All three colored lights start black; the intro and updateMenuItems bring their
            // diffuse colors up over time.
            Project.MyDevice.RenderState.Lighting = true;

            Project.MyDevice.RenderState.FogEnable = false;

            Project.MyDevice.Lights[0].Type = LightType.Directional;
            Project.MyDevice.Lights[0].Diffuse = System.Drawing.Color.FromArgb(0, 0, 0);
            Project.MyDevice.Lights[0].Direction = new Vector3(0, -1, 1);
            Project.MyDevice.Lights[0].Enabled = true;

            Project.MyDevice.Lights[1].Type = LightType.Directional;
            Project.MyDevice.Lights[1].Diffuse = System.Drawing.Color.FromArgb(0, 0, 0);
            Project.MyDevice.Lights[1].Direction = new Vector3(-1, 1, 1);
            Project.MyDevice.Lights[1].Enabled = true;

            Project.MyDevice.Lights[2].Type = LightType.Directional;
            Project.MyDevice.Lights[2].Diffuse = System.Drawing.Color.FromArgb(0, 0, 0);
            Project.MyDevice.Lights[2].Direction = new Vector3(1, 1, 1);
            Project.MyDevice.Lights[2].Enabled = true;

            // Lights 3 to 5 are switched off so lights left over from another level do not tint
            // the menu.
            Project.MyDevice.Lights[3].Type = LightType.Directional;
            Project.MyDevice.Lights[3].Enabled = false;
            Project.MyDevice.Lights[4].Type = LightType.Directional;
            Project.MyDevice.Lights[4].Enabled = false;
            Project.MyDevice.Lights[5].Type = LightType.Directional;
            Project.MyDevice.Lights[5].Enabled = false;

            Project.MyDevice.RenderState.ShadeMode = ShadeMode.Gouraud;
            Project.MyDevice.RenderState.Ambient = System.Drawing.Color.Black;
        }

        /// the corner logo position (Y represents the "transition" from on- to offscreen and vice versa
        private Microsoft.DirectX.Vector2 mNovaPos = new Vector2(25, 0);

        /// the back button positions (Y represents the selection (-30) and deselection (-60) positions)
        private Microsoft.DirectX.Vector2 mBackPos = new Vector2(900, -30);

        /// the start button positions (Y represents the selection (-150) and deselection (-180) positions)
        private Microsoft.DirectX.Vector2 mStartPos = new Vector2(25, -150);

        /// the highscore button positions (Y represents the selection (-120) and deselection (-150) positions)
        private Microsoft.DirectX.Vector2 mHighscorePos = new Vector2(25, -120);

        /// the settings button positions (Y represents the selection (-60) and deselection (-90) positions)
        private Microsoft.DirectX.Vector2 mSettingsPos = new Vector2(25, -60);

        /// the help button positions (Y represents the selection (-90) and deselection (-120) positions)
        private Microsoft.DirectX.Vector2 mHelpPos = new Vector2(25, -90);

        /// the exit button positions (Y represents the selection (-30) and deselection (-60) positions)
        private Microsoft.DirectX.Vector2 mExitPos = new Vector2(25, -30);

        /// the image from the help or highscore submenus (as 0,250) it's offscreen to the left (as 900,250) it's onscreen next to the button
        private Microsoft.DirectX.Vector2 mBGImagePos = new Vector2(0, 250);



        /// the (current) start positions for the logo transitions
        private Microsoft.DirectX.Vector2 mNovaPosStart = new Vector2(25, 0);

        /// the (current) start positions for the back button transitions
        private Microsoft.DirectX.Vector2 mBackPosStart = new Vector2(900, -30);

        /// the (current) start positions for the start button transitions
        private Microsoft.DirectX.Vector2 mStartPosStart = new Vector2(25, -150);

        /// the (current) start positions for the highscore button transitions
        private Microsoft.DirectX.Vector2 mHighscorePosStart = new Vector2(25, -120);

        /// the (current) start positions for the settings transitions
        private Microsoft.DirectX.Vector2 mSettingsPosStart = new Vector2(25, -60);

        /// the(current)  start positions for the help button transitions
        private Microsoft.DirectX.Vector2 mHelpPosStart = new Vector2(25, -90);

        /// the (current) start positions for the exit button  transitions
        private Microsoft.DirectX.Vector2 mExitPosStart = new Vector2(25, -30);

        /// the (current) start positions for the image transitions
        private Microsoft.DirectX.Vector2 mBGImagePosStart = new Vector2(0, 250);

        /// flag if the data image is at the top or bottom of the screen
        private bool mDataImageTop = true;


        /// local variable for keeping track of transitions. as long as this is
        /// negative, we're still in the menu intro
        private float mTransitionTime = -2;

        /// the length of a single transition
        private float mTransitionLength = 1.5f;

        /// flag if the intro is playing (most likely at the start of the game)
        private bool mIntro = true;

        /// the length of the intro itself
        /// this includes the time for the light blend in and the time for the pulsating magenta as well
        /// so if you want to have more lightfade in and out make mIntroLength smaller than the mLightBlendInLength!
        private float mIntroLength = 10;

        /// the time of the light blend in ony
        private float mLightBlendInLength = 3;

        /// the time of the black-white-background fade in
        private float mBGBlendInLength = 2;

        /// the time in the intro kit where the black-white-background starts to blend in
        private float mBGBlendInBegin = 7;

        /// method to render the highscore menu
        private void renderHighscore()
        {
            if (mCurrentScreen == MENUSCREENS.HIGHSCORE)
            {
                // The fade-in of the rows is clamped to 1 once the screen transition is done.
                float blendFactor = mTransitionTime / mTransitionLength;
                if (blendFactor > 1.0f)
                    blendFactor = 1.0f;

                float blend = blendFactor;
                // Everything scales with window width against a 1024-pixel layout. At 1024x768:
                // scaleFactorX = 1, the 512-pixel-high image is centered at baseY = (768 - 512) /
                // 2 = 128, and one row is oY = 512 / 6 ≈ 85.3 pixels, with the detail line half a
                // row lower (oX ≈ 42.7).
                float scaleFactorX = 1.0f / 1024.0f * Project.CurrentWindowWidth;
                float baseY = Project.CurrentWindowHeight;
                baseY -= 512 * scaleFactorX;
                float oY = 512 * scaleFactorX / 6;
                float oX = oY - oY / 2;
                float hy = oY / 2.3f / Project.CurrentWindowHeight;
                float hsy = oY / 4.0f / Project.CurrentWindowHeight;
                baseY = baseY / 2;
                baseY += 0.5f * oY;
                // Scrolling moves one row every 2 seconds. The integer part picks the first entry
                // and the fraction shifts all rows up smoothly.
                float totalTime = mTransitionTime / 2;
                mFirstScoreIndex = (int)totalTime;
                // The scroll wraps after count + 5 steps, so the list scrolls in from five empty
                // rows at the bottom, runs through, and starts over. An empty list gives modulo 5,
                // so nothing is drawn and no division by zero can occur.
                mFirstScoreIndex %= (mHighscoreList.Count + 5);
                totalTime %= (mHighscoreList.Count + 5);
                // Example with 3 entries at mTransitionTime 7: totalTime 3.5, first index 3, and
                // all rows are shifted up by half a row.
                baseY -= oY * (totalTime - mFirstScoreIndex);

                for (int j = 0; j < 6; j++)
                {
                    // Row j shows entry j + mFirstScoreIndex - 5. In the example, rows 2 to 4 show
                    // entries 0 to 2, and row 5 would be entry 3, past the end, so drawing stops.
                    if (j + mFirstScoreIndex - 5 >= mHighscoreList.Count)
                        break;

                    blend = blendFactor;
                    // The top row fades out and the bottom row fades in with the scroll fraction,
                    // so rows do not pop at the edges of the image.
                    if (j == 0)
                        blend *= 1 - (totalTime - mFirstScoreIndex);

                    if (j == 5)
                        blend *= (totalTime - mFirstScoreIndex);

                    // Negative indices are the empty lead-in rows at the start of each cycle, and
                    // nothing is drawn for them.
                    if (j + mFirstScoreIndex - 5 >= 0)
                    {
                        // The rank shown is the 1-based position in the sorted list, one more than
                        // the entry index.
                        mHud.renderNumber(0.01953125f, (baseY + oY * j) / Project.CurrentWindowHeight, hy, Color.FromArgb(0, (int)(196 * blend), 0).ToArgb(), j + mFirstScoreIndex - 4, 3);
                        mHud.renderText(0.09277344f, (baseY + oY * j) / Project.CurrentWindowHeight, hy, Color.FromArgb((int)(255 * blend), (int)(255 * blend), (int)(255 * blend)).ToArgb(), mHighscoreList[j + mFirstScoreIndex - 5].mName);
                        mHud.renderText(0.09277344f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb((int)(255 * blend), (int)(255 * blend), (int)(255 * blend)).ToArgb(), "score : ");
                        mHud.renderNumber(0.2001953125f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb((int)(128 * blend), (int)(128 * blend), (int)(255 * blend)).ToArgb(), mHighscoreList[j + mFirstScoreIndex - 5].mScore, 6);
                        mHud.renderText(0.28808594f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb((int)(255 * blend), (int)(255 * blend), (int)(255 * blend)).ToArgb(), "gates : ");
                        mHud.renderNumber(0.3955078f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb(0, (int)(128 * blend), 0).ToArgb(), mHighscoreList[j + mFirstScoreIndex - 5].mGatesHit, 3);
                        mHud.renderText(0.44921875f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb((int)(255 * blend), (int)(255 * blend), (int)(255 * blend)).ToArgb(), "missed : ");
                        mHud.renderNumber(0.57128906f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb((int)(128 * blend), 0, 0).ToArgb(), mHighscoreList[j + mFirstScoreIndex - 5].mGatesMiss, 3);
                        mHud.renderText(0.62011719f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb((int)(255 * blend), (int)(255 * blend), (int)(255 * blend)).ToArgb(), "ast.: ");
                        mHud.renderNumber(0.703125f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb(0, (int)(128 * blend), 0).ToArgb(), mHighscoreList[j + mFirstScoreIndex - 5].mAsteroidKill, 3);
                        mHud.renderText(0.74707031f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb((int)(255 * blend), (int)(255 * blend), (int)(255 * blend)).ToArgb(), "col.: ");
                        mHud.renderNumber(0.83007813f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb((int)(128 * blend), 0, 0).ToArgb(), mHighscoreList[j + mFirstScoreIndex - 5].mAsteroidHit, 3);
                        mHud.renderText(0.874023438f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb((int)(255 * blend), (int)(255 * blend), (int)(255 * blend)).ToArgb(), "renrinex :");
                        mHud.renderNumber(0.9472656f, (baseY + oX + oY * j) / Project.CurrentWindowHeight, hsy, Color.FromArgb((int)(96 * blend), (int)(96 * blend), (int)(196 * blend)).ToArgb(), mHighscoreList[j + mFirstScoreIndex - 5].mSymbols, 3);
                    }
                }
            }

        }

        /// <summary>
        /// standard update method with animation and logo movement
        /// </summary>
        /// <param name="elapsedTime">the elapsed time since the last update</param>
        public override void update(float elapsedTime)
        {
            // Every frame adds elapsed time. The counter starts at -2, so the first two seconds
            // return early below.
            updateCounter++;

            mTransitionTime += elapsedTime;

            /// if the transition time is still negative
            /// then we can savely return we're not done with the logo rotations
            if (mTransitionTime < 0)
                return;

            /// hold the nice animation key
            Vector3 blend = mCurves.getValue(0, mTransitionTime / mTransitionLength);
            // The curve value is clamped because curves may overshoot past the transition length.
            float blendFactor = blend.X;
            if (blendFactor > 1.0f)
                blendFactor = 1.0f;

            /// update the logo light colors and the turning scene
            updateIntro(ref blend, ref blendFactor);

            /// store the continuing transitions of all menu items
            float scaleFactorX;
            float baseX;
            float baseY;
            CustomVertex.TransformedTextured[] verts;
            // The order of these calls matters: updateIntro may replace blendFactor, which the
            // layout steps then use.
            updateMenuItems(blendFactor, out scaleFactorX, out baseX, out baseY, out verts);

            /// now update all fancy images (these are the bg stream and the data image on the right side
            updateImages(blendFactor, scaleFactorX, ref baseX, ref baseY, ref verts);


            /// update the corner logo primitive
            updateLogo(blendFactor, ref baseX, ref baseY, ref verts);

            mLogo.update(elapsedTime, Matrix.Identity);

            // The gamepad is polled every frame, even while the intro is still running.
            checkGamePad();
        }

        /// <summary>
        /// method to check if the user is moving around with the gamepad
        /// </summary>
        private void checkGamePad()
        {
            if (Project.Joystick != null)
            {
                bool up = false;
                bool down = false;
                bool button = false;
                bool left = false;
                bool right = false;
                JoystickState jsState = Project.Joystick.CurrentJoystickState;

                // ±1250 is the dead zone for the axis values. Positive Y calls nextItem and
                // negative Y calls prevItem, the same mapping the keyboard uses.
                if (jsState.Y > 1250)
                    up = true;
                if (jsState.Y < -1250)
                    down = true;
                // Left and right only count on the detail slider, so the sideways axis does
                // nothing elsewhere.
                if (mSelectedItem == MENUITEMS.DETAIL)
                {
                    if (jsState.X < -1250)
                        left = true;
                    if (jsState.X > 1250)
                        right = true;
                }

                // Any nonzero button byte counts as a press.
                foreach (byte b in jsState.GetButtons())
                {
                    if (b != 0)
                        button = true;
                }
                if (!mIntro)
                {
                    // Every action fires only on the frame the pad goes from released to pressed
                    // (mPadPressed), so holding a direction moves one step, not one step per
                    // frame.
                    if (up && !mPadPressed)
                        if (mConfigState == 0 || mConfigState == 4)
                            nextItem();
                    if (down && !mPadPressed)
                        if (mConfigState == 0 || mConfigState == 4)
                            prevItem();
                    if (button && !mPadPressed)
                        executeMenu();

                    if (left && !mPadPressed)
                        if (mConfigState == 0 || mConfigState == 4)
                        {
                            // The detail level moves in steps of 0.1 and is kept between 0.1 and
                            // 1.0, the same as with the keyboard.
                            RENRINEX_Game.DETAILMULT -= 0.1f;
                            if (RENRINEX_Game.DETAILMULT < 0.1f)
                                RENRINEX_Game.DETAILMULT = 0.1f;
                            selectItem(MENUITEMS.DETAIL);
                        }
                    if (right && !mPadPressed)
                        if (mConfigState == 0 || mConfigState == 4)
                        {
                            RENRINEX_Game.DETAILMULT += 0.1f;
                            if (RENRINEX_Game.DETAILMULT > 1.0f)
                                RENRINEX_Game.DETAILMULT = 1.0f;
                            selectItem(MENUITEMS.DETAIL);
                        }
                }
                else
                {
                    // end intro by pressing a button
                    if (button)
                    {
                        // go to animations
                        mTransitionTime = mIntroLength - 0.1f;
                        // Skipping the intro jumps to just before its end, so the next update
                        // finishes it. The background is forced to full white because its fade
                        // would otherwise stop partway.
                        mBGColor = System.Drawing.Color.FromArgb(255, 255, 255);
                        mIntroSound.Stop();
                    }
                }
                // Any input held this frame blocks the edge trigger until the pad is fully
                // released.
                if (up || down || button || left || right)
                    mPadPressed = true;
                else
                    mPadPressed = false;
            }
        }

        /// <summary>
        /// method to update the corner logo
        /// </summary>
        /// <param name="blendFactor">from transition actual progress</param>
        /// <param name="baseX">the start X position</param>
        /// <param name="baseY">the start Y position</param>
        /// <param name="verts">the actual primitive for holding the positions of the vertices</param>
        private void updateLogo(float blendFactor, ref float baseX, ref float baseY, ref CustomVertex.TransformedTextured[] verts)
        {
            baseX = 0;

            // The logo slides over 118 pixels only while its start and target flags differ.
            // Otherwise it rests fully hidden below the screen or fully shown.
            if (mNovaPosStart.Y != mNovaPos.Y)
                if (mNovaPos.Y < 1)
                    baseY = Project.CurrentWindowHeight - (1 - blendFactor) * 118;
                else
                    baseY = Project.CurrentWindowHeight - blendFactor * 118;
            else
                if (mNovaPos.Y < 1)
                    baseY = Project.CurrentWindowHeight;
                else
                    baseY = Project.CurrentWindowHeight - 118;

            // The logo image is 268 pixels wide, anchored to the right edge.
            baseX = Project.CurrentWindowWidth - 268;

            verts = (CustomVertex.TransformedTextured[])mNovaLogo.Lock(0, 0);
            verts[0].X = baseX;
            verts[0].Y = baseY;
            verts[1].X = Project.CurrentWindowWidth;
            verts[1].Y = baseY;
            verts[2].X = Project.CurrentWindowWidth;
            verts[2].Y = baseY + 118;
            verts[3].X = baseX;
            verts[3].Y = baseY + 118;
            // Vertices 4 and 5 close the fan at the left edge, so the strip spans the full window
            // width at the logo's height.
            verts[4].X = 0;
            verts[4].Y = baseY + 118;
            verts[5].X = 0;
            verts[5].Y = baseY;
            mNovaLogo.Unlock();
        }

        /// <summary>
        /// method to update the data streams
        /// </summary>
        /// <param name="blendFactor">from transition actual progress</param>
        /// <param name="scaleFactorX">the scalefactor to fit in the screensize</param>
        /// <param name="baseX">the start X position</param>
        /// <param name="baseY">the start Y position</param>
        /// <param name="verts">the actual primitive for holding the positions of the vertices</param>
        private void updateImages(float blendFactor, float scaleFactorX, ref float baseX, ref float baseY, ref CustomVertex.TransformedTextured[] verts)
        {
            // The frame blends between its start and target X in 1024-unit layout space and is
            // then scaled to the window width.
            baseX = mBGImagePos.X * blendFactor + mBGImagePosStart.X * (1 - blendFactor);
            baseX *= scaleFactorX;
            baseY = Project.CurrentWindowHeight;
            baseY -= 512 * scaleFactorX;
            // The 512-unit-high image is centered vertically.
            baseY = baseY / 2;

            CustomVertex.TransformedColoredTextured[] bgVerts = (CustomVertex.TransformedColoredTextured[])mBGImage.Lock(0, 0);
            bgVerts[0].X = baseX - 4;
            bgVerts[0].Y = baseY;
            bgVerts[0].Color = mBGColor.ToArgb();
            // The frame is 1032 units wide (from -4 to 1028), a little wider than the screen so
            // its edges stay hidden.
            bgVerts[1].X = baseX + 1028 * scaleFactorX;
            bgVerts[1].Y = baseY;
            bgVerts[1].Color = mBGColor.ToArgb();
            bgVerts[2].X = baseX + 1028 * scaleFactorX;
            bgVerts[2].Y = baseY + 512 * scaleFactorX;
            bgVerts[2].Color = mBGColor.ToArgb();
            bgVerts[3].X = baseX - 4;
            bgVerts[3].Y = baseY + 512 * scaleFactorX;
            bgVerts[3].Color = mBGColor.ToArgb();
            mBGImage.Unlock();


            verts = (CustomVertex.TransformedTextured[])mDataImage.Lock(0, 0);
            // The data image sits directly left of the frame. With the frame at 0 it is off
            // screen, and at 1034 it covers the screen.
            verts[0].X = baseX - 1036 * scaleFactorX;
            verts[0].Y = baseY;
            verts[1].X = baseX - 4 * scaleFactorX;
            verts[1].Y = baseY;
            verts[2].X = baseX - 4 * scaleFactorX;
            verts[2].Y = baseY + 512 * scaleFactorX;
            verts[3].X = baseX - 1036 * scaleFactorX;
            verts[3].Y = baseY + 512 * scaleFactorX;
            // Both screen textures hold two 512-row images; Tv 0 to 0.5 picks the top one and 0.5
            // to 1 the bottom.
            if (mDataImageTop)
            {
                verts[0].Tu = 0;
                verts[1].Tu = 1;
                verts[2].Tu = 1;
                verts[3].Tu = 0;
                verts[0].Tv = 0;
                verts[1].Tv = 0;
                verts[2].Tv = 0.5f;
                verts[3].Tv = 0.5f;
            }
            else
            {
                verts[0].Tu = 0;
                verts[1].Tu = 1;
                verts[2].Tu = 1;
                verts[3].Tu = 0;
                verts[0].Tv = 0.5f;
                verts[1].Tv = 0.5f;
                verts[2].Tv = 1f;
                verts[3].Tv = 1f;
            }
            mDataImage.Unlock();
        }

        /// <summary>
        /// method to update the menu items
        /// </summary>
        /// <param name="blendFactor">from transition actual progress</param>
        /// <param name="scaleFactorX">the scalefactor to fit in the screensize</param>
        /// <param name="baseX">the start X position</param>
        /// <param name="baseY">the start Y position</param>
        /// <param name="verts">the actual primitive for holding the positions of the vertices</param>
        private void updateMenuItems(float blendFactor, out float scaleFactorX, out float baseX, out float baseY, out CustomVertex.TransformedTextured[] verts)
        {
            // All menu layout is in 1024-unit space, and Y is also multiplied by the width-based
            // factor, so the layout keeps its proportions.
            scaleFactorX = 1.0f / 1024.0f * Project.CurrentWindowWidth;

            // flashy lights fade in and out
            if (!mIntro)
            {
                // After the intro the three colored lights follow the transition curve, from 0 up
                // to a maximum channel value of 25.
                Project.MyDevice.Lights[0].Diffuse = System.Drawing.Color.FromArgb((int)(blendFactor * 25), (int)(blendFactor * 5), (int)(blendFactor * 5));
                Project.MyDevice.Lights[0].Update();
                Project.MyDevice.Lights[1].Diffuse = System.Drawing.Color.FromArgb((int)(blendFactor * 5), (int)(blendFactor * 25), (int)(blendFactor * 5));
                Project.MyDevice.Lights[1].Update();
                Project.MyDevice.Lights[2].Diffuse = System.Drawing.Color.FromArgb((int)(blendFactor * 5), (int)(blendFactor * 5), (int)(blendFactor * 25));
                Project.MyDevice.Lights[2].Update();
            }

            /* fake back button for nicer transition from left corner to center of the screen */
            baseX = mBackPos.X * blendFactor + mBackPosStart.X * (1 - blendFactor);
            baseY = mBackPos.Y * blendFactor + mBackPosStart.Y * (1 - blendFactor);
            baseX *= scaleFactorX;
            baseY *= scaleFactorX;
            verts = (CustomVertex.TransformedTextured[])mBackItem.Lock(0, 0);
            verts[0].X = baseX;
            verts[0].Y = baseY;
            // Each item quad is 155 by 30 layout units.
            verts[1].X = baseX + 155 * scaleFactorX;
            verts[1].Y = baseY;
            verts[2].X = baseX + 155 * scaleFactorX;
            verts[2].Y = baseY + 30 * scaleFactorX;
            verts[3].X = baseX;
            verts[3].Y = baseY + 30 * scaleFactorX;
            mBackItem.Unlock();

            baseX = mStartPos.X * blendFactor + mStartPosStart.X * (1 - blendFactor);
            baseY = mStartPos.Y * blendFactor + mStartPosStart.Y * (1 - blendFactor);
            baseX *= scaleFactorX;
            baseY *= scaleFactorX;
            verts = (CustomVertex.TransformedTextured[])mStartItem.Lock(0, 0);
            verts[0].X = baseX;
            verts[0].Y = baseY;
            verts[1].X = baseX + 155 * scaleFactorX;
            verts[1].Y = baseY;
            verts[2].X = baseX + 155 * scaleFactorX;
            verts[2].Y = baseY + 30 * scaleFactorX;
            verts[3].X = baseX;
            verts[3].Y = baseY + 30 * scaleFactorX;
            mStartItem.Unlock();

            baseX = mSettingsPos.X * blendFactor + mSettingsPosStart.X * (1 - blendFactor);
            baseY = mSettingsPos.Y * blendFactor + mSettingsPosStart.Y * (1 - blendFactor);
            baseX *= scaleFactorX;
            baseY *= scaleFactorX;
            verts = (CustomVertex.TransformedTextured[])mSettingsItem.Lock(0, 0);
            verts[0].X = baseX;
            verts[0].Y = baseY;
            verts[1].X = baseX + 155 * scaleFactorX;
            verts[1].Y = baseY;
            verts[2].X = baseX + 155 * scaleFactorX;
            verts[2].Y = baseY + 30 * scaleFactorX;
            verts[3].X = baseX;
            verts[3].Y = baseY + 30 * scaleFactorX;
            mSettingsItem.Unlock();

            baseX = mHighscorePos.X * blendFactor + mHighscorePosStart.X * (1 - blendFactor);
            baseY = mHighscorePos.Y * blendFactor + mHighscorePosStart.Y * (1 - blendFactor);
            baseX *= scaleFactorX;
            baseY *= scaleFactorX;
            verts = (CustomVertex.TransformedTextured[])mHighscoreItem.Lock(0, 0);
            verts[0].X = baseX;
            verts[0].Y = baseY;
            verts[1].X = baseX + 155 * scaleFactorX;
            verts[1].Y = baseY;
            verts[2].X = baseX + 155 * scaleFactorX;
            verts[2].Y = baseY + 30 * scaleFactorX;
            verts[3].X = baseX;
            verts[3].Y = baseY + 30 * scaleFactorX;
            mHighscoreItem.Unlock();

            baseX = mHelpPos.X * blendFactor + mHelpPosStart.X * (1 - blendFactor);
            baseY = mHelpPos.Y * blendFactor + mHelpPosStart.Y * (1 - blendFactor);
            baseX *= scaleFactorX;
            baseY *= scaleFactorX;
            verts = (CustomVertex.TransformedTextured[])mHelpItem.Lock(0, 0);
            verts[0].X = baseX;
            verts[0].Y = baseY;
            verts[1].X = baseX + 155 * scaleFactorX;
            verts[1].Y = baseY;
            verts[2].X = baseX + 155 * scaleFactorX;
            verts[2].Y = baseY + 30 * scaleFactorX;
            verts[3].X = baseX;
            verts[3].Y = baseY + 30 * scaleFactorX;
            mHelpItem.Unlock();

            baseX = mExitPos.X * blendFactor + mExitPosStart.X * (1 - blendFactor);
            baseY = mExitPos.Y * blendFactor + mExitPosStart.Y * (1 - blendFactor);
            baseX *= scaleFactorX;
            baseY *= scaleFactorX;
            verts = (CustomVertex.TransformedTextured[])mExitItem.Lock(0, 0);
            verts[0].X = baseX;
            verts[0].Y = baseY;
            verts[1].X = baseX + 155 * scaleFactorX;
            verts[1].Y = baseY;
            verts[2].X = baseX + 155 * scaleFactorX;
            verts[2].Y = baseY + 30 * scaleFactorX;
            verts[3].X = baseX;
            verts[3].Y = baseY + 30 * scaleFactorX;
            mExitItem.Unlock();
        }

        /// <summary>
        /// method to update all the intro stuff
        /// </summary>
        /// <param name="blend">the output curve blend vector</param>
        /// <param name="blendFactor">the output curve blend factor</param>
        private void updateIntro(ref Vector3 blend, ref float blendFactor)
        {
            if (mIntro)
            {
                // Intro timeline with the default lengths: lights fade in from 0 to 3 s and out
                // from 3 to 6 s, then hold dim. The background fades from 7 to 9 s, and the menu
                // takes over at 10 s. blendFactor is held at 0 throughout, so items keep their
                // start positions.
                if (mTransitionTime < mIntroLength)
                {
                    blendFactor = 0;
                    if (mTransitionTime < mLightBlendInLength)
                    {
                        Project.MyDevice.Lights[0].Diffuse = Color.FromArgb((int)((mTransitionTime / mLightBlendInLength) * 255), 0, 0);
                        Project.MyDevice.Lights[0].Update();
                        Project.MyDevice.Lights[1].Diffuse = Color.FromArgb(0, (int)((mTransitionTime / mLightBlendInLength) * 255), 0);
                        Project.MyDevice.Lights[1].Update();
                        Project.MyDevice.Lights[2].Diffuse = Color.FromArgb(0, 0, (int)((mTransitionTime / mLightBlendInLength) * 255));
                        Project.MyDevice.Lights[2].Update();
                    }
                    else if (mTransitionTime < mLightBlendInLength * 2)
                    {
                        int val = (int)((1.0f - ((mTransitionTime - mLightBlendInLength) / mLightBlendInLength)) * 255);
                        Project.MyDevice.Lights[0].Diffuse = Color.FromArgb(val, 0, 0);
                        Project.MyDevice.Lights[0].Update();
                        Project.MyDevice.Lights[1].Diffuse = Color.FromArgb(0, val, 0);
                        Project.MyDevice.Lights[1].Update();
                        Project.MyDevice.Lights[2].Diffuse = Color.FromArgb(0, 0, val);
                        Project.MyDevice.Lights[2].Update();
                    }
                    else
                    {
                        Project.MyDevice.Lights[0].Diffuse = Color.FromArgb(25, 0, 0);
                        Project.MyDevice.Lights[0].Update();
                        Project.MyDevice.Lights[1].Diffuse = Color.FromArgb(0, 25, 0);
                        Project.MyDevice.Lights[1].Update();
                        Project.MyDevice.Lights[2].Diffuse = Color.FromArgb(0, 0, 25);
                        Project.MyDevice.Lights[2].Update();
                        // The logo is parked out of view from 6 s until the menu appears.
                        mLogo.position.X = -500;
                        mLogo.position.Y = -500;
                    }
                    if (mTransitionTime > mBGBlendInBegin && mTransitionTime < mBGBlendInBegin + mBGBlendInLength)
                    {
                        int val = (int)(((mTransitionTime - mBGBlendInBegin) / mBGBlendInLength) * 255);
                        mBGColor = Color.FromArgb(val, val, val);
                    }
                }
                else
                {
                    // After the intro length is reached, the curve is sampled relative to the end
                    // of the intro.
                    blend = mCurves.getValue(0, (mTransitionTime - mIntroLength) / mTransitionLength);
                    blendFactor = blend.X;
                }
                // Leaving the intro plays the start jingle, selects START and resets the time. The
                // timer restarting at 0 then drives the transition of the items into their base
                // positions.
                if (mTransitionTime - mIntroLength > 0)
                {
                    if (!mMenuStart.IsPlaying)
                        mMenuStart.Play();
                    mIntro = false;
                    selectItem(MENUITEMS.START);
                    // Because mIntro is false from here on, this block runs only once.
                    mTransitionTime = 0;
                }
            }

        }

        /// <summary>
        /// render the whole level
        /// </summary>
        public override void render()
        {
            Project.MyDevice.RenderState.Lighting = true;
            // The menu is drawn in screen space without depth testing, so draw order decides which
            // element ends up on top.
            Project.MyDevice.RenderState.ZBufferEnable = false;
            Project.MyDevice.RenderState.FogEnable = false;
            Project.MyDevice.Transform.World = Matrix.Identity;

            /// firstly render the highscore/help images
            Project.MyDevice.SetTexture(0, mDataTex);
            Project.MyDevice.VertexFormat = CustomVertex.TransformedTextured.Format;
            Project.MyDevice.SetStreamSource(0, mDataImage, 0);
            // The data image is drawn first and opaque, so the frame drawn next covers only its
            // own area.
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

            /// then render the background frame of the images
            Project.MyDevice.SetTexture(0, mMainMenuTex);
            Project.MyDevice.VertexFormat = CustomVertex.TransformedColoredTextured.Format;
            Project.MyDevice.SetStreamSource(0, mBGImage, 0);
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

            Project.MyDevice.RenderState.AlphaBlendEnable = true;
            // One/One is additive blending: item labels brighten what lies below them, and black
            // areas of the atlas stay invisible.
            Project.MyDevice.RenderState.SourceBlend = Blend.One;
            Project.MyDevice.RenderState.DestinationBlend = Blend.One;

            /// and then get on with the rest
            Project.MyDevice.VertexFormat = CustomVertex.TransformedTextured.Format;

            /// firstly render the fake back button
            Project.MyDevice.SetStreamSource(0, mBackItem, 0);
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

            /// render start button
            Project.MyDevice.SetStreamSource(0, mStartItem, 0);
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

            /// render settings button
            Project.MyDevice.SetStreamSource(0, mSettingsItem, 0);
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

            /// render highscore button
            Project.MyDevice.SetStreamSource(0, mHighscoreItem, 0);
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

            /// render help button
            Project.MyDevice.SetStreamSource(0, mHelpItem, 0);
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

            /// render exit button
            Project.MyDevice.SetStreamSource(0, mExitItem, 0);
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

            /// as last object render nova logo
            Project.MyDevice.SetStreamSource(0, mNovaLogo, 0);
            // Six vertices give four triangles in the fan.
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 4);

            // and then render highscore entries
            renderHighscore();

            // mConfigState selects the prompt. State 1 asks for the brake button, 2 for
            // accelerate, 3 for afterburner, and 4 confirms that all other buttons fire.
            switch (mConfigState)
            {
                case 1:
                    mHud.renderText(0.1f, 0.6f, 0.045f, Color.FromArgb(255, 255, 255).ToArgb(), "Bitte Button fuer Abbremsen druecken");
                    break;
                case 2:
                    mHud.renderText(0.1f, 0.6f, 0.045f, Color.FromArgb(255, 255, 255).ToArgb(), "Bitte Button fuer Beschleunigen druecken");
                    break;
                case 3:
                    mHud.renderText(0.1f, 0.6f, 0.045f, Color.FromArgb(255, 255, 255).ToArgb(), "Bitte Button fuer Afterburner druecken");
                    break;
                case 4:
                    mHud.renderText(0.1f, 0.6f, 0.045f, Color.FromArgb(255, 255, 255).ToArgb(), "Alle anderen Knoepfe feuern die Waffen ab");
                    break;
            }

            /// reset all really important raster stuff
            Project.MyDevice.RenderState.ZBufferEnable = true;
            Project.MyDevice.RenderState.Lighting = true;

            /// and last but not least satisfy the eyecandy factor and render the transitional logo
            Project.MyDevice.Transform.World = mLogo.getTransformationMatrix();
            mLogo.render();

            // The default opaque blend state is restored so the next level starts from it.
            Project.MyDevice.RenderState.AlphaBlendEnable = false;
            Project.MyDevice.RenderState.SourceBlend = Blend.One;
            Project.MyDevice.RenderState.DestinationBlend = Blend.Zero;
        }

        /// <summary>
        /// method to handle keyboard inputs
        /// </summary>
        /// <param name="key">the event arguments from the system keyboard information stuff</param>
        public override void keyHandler(KeyEventArgs key, bool down)
        {
            // While the gamepad query waits for a button, all keys are ignored, so only the pad
            // can continue the configuration.
            if (mConfigState != 0 && mConfigState != 4)
            {
                return;
            }

            if (down)
            {

                // During the intro only Space is handled, and it skips the intro the same way a
                // gamepad button does.
                if (mIntro)
                {
                    // end intro by pressing space
                    if (key.KeyCode == Keys.Space)
                    {
                        // go to animations
                        mTransitionTime = mIntroLength - 0.1f;
                        mBGColor = System.Drawing.Color.FromArgb(255, 255, 255);
                        mIntroSound.Stop();
                    }
                }
                else
                {
                    // switch to next menu item key pressed
                    if (key.KeyCode == Keys.S || key.KeyCode == Keys.Down)
                    {
                        nextItem();
                    }
                    else
                        // switch to prev menu item key pressed
                        if (key.KeyCode == Keys.W || key.KeyCode == Keys.Up)
                    {
                        prevItem();
                    }
                    else
                        // go to next menu queue selected key pressed
                        if (key.KeyCode == Keys.Space)
                    {
                        executeMenu();
                    }
                    else
                        if (mSelectedItem == MENUITEMS.DETAIL)
                    {
                        // Left and right change the detail level only while the detail item is
                        // selected.
                        if (key.KeyCode == Keys.A || key.KeyCode == Keys.Left)
                        {
                            RENRINEX_Game.DETAILMULT -= 0.1f;
                            if (RENRINEX_Game.DETAILMULT < 0.1f)
                                RENRINEX_Game.DETAILMULT = 0.1f;
                            selectItem(MENUITEMS.DETAIL);
                        }
                        if (key.KeyCode == Keys.D || key.KeyCode == Keys.Right)
                        {
                            RENRINEX_Game.DETAILMULT += 0.1f;
                            if (RENRINEX_Game.DETAILMULT > 1.0f)
                                RENRINEX_Game.DETAILMULT = 1.0f;
                            selectItem(MENUITEMS.DETAIL);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// execute the selected menu item
        /// </summary>
        private void executeMenu()
        {
            switch (mSelectedItem)
            {
                case MENUITEMS.EXIT:
                    // Exit disposes the game framework directly, without playing a sound.
                    Project.GameFramework.Dispose();
                    break;
                case MENUITEMS.START:
                    mMenuSelect.Play();
                    // Starting replaces the current level. Reset is called at once so the new
                    // level can set up its view for the current window size.
                    RENRINEX_Game.CurrentLevel = new RENRINEX_GameLevel();
                    RENRINEX_Game.CurrentLevel.reset();
                    break;
                case MENUITEMS.HELP:
                    mMenuSelect.Play();
                    switchTo(MENUSCREENS.HELP);
                    break;
                case MENUITEMS.HIGHSCORE:
                    mMenuSelect.Play();
                    switchTo(MENUSCREENS.HIGHSCORE);
                    break;
                case MENUITEMS.SETTINGS:
                    mMenuSelect.Play();
                    switchTo(MENUSCREENS.SETTINGS);
                    break;
                case MENUITEMS.BACK:
                    mMenuSelect.Play();
                    switchTo(MENUSCREENS.BASE);
                    break;
                case MENUITEMS.GAMEPAD:
                    configureGamepad();
                    break;
                // Detail takes no action on confirm; it is changed with left and right.
                case MENUITEMS.DETAIL:
                    break;
            }
        }

        /// <summary>
        /// method to run through the configuration process
        /// reading din all buttons per frame
        /// we'll let the framework handle the button assgiment as the GetButtons() returns them from our paramter set
        /// </summary>
        private void configureGamepad()
        {
            int button = -1;
            if (Project.Joystick != null)
            {
                JoystickState jsState = Project.Joystick.CurrentJoystickState;
                byte[] b = jsState.GetButtons();
                // If several buttons are held, the highest index wins.
                for (int i = 0; i < b.Length; i++)
                {
                    if (b[i] != 0)
                        button = i;
                }
            }
            // With no button held, the configuration state does not advance.
            if (button < 0)
                return;

            // The state advances on each press. The press that starts the query only moves to
            // state 1; the next three presses assign brake (DECBTN), accelerate (INCBTN) and
            // afterburner (AFTBTN), and the press after that returns to 0.
            mConfigState++;
            if (mConfigState == 5)
                mConfigState = 0;
            switch (mConfigState)
            {
                case 1:
                    break;
                case 2:
                    RENRINEX_Game.DECBTN = button;
                    break;
                case 3:
                    RENRINEX_Game.INCBTN = button;
                    break;
                case 4:
                    RENRINEX_Game.AFTBTN = button;
                    // The last button completes the setup, so the configuration is saved now.
                    RENRINEX_Game.storeConfig();
                    break;
            }
        }
    }
}
