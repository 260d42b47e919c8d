/*
 * Collectible logo that spins until the player reaches it. Each update does one of three things.
 * It removes the logo once the player is more than 1000 past it. It collects the logo when the
 * player is inside a 250 by 250 square around it in X and Z, with Y not tested. Otherwise it spins
 * the logo and updates the base transform.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;


namespace IxveNix
{
    class RENRINEX_Symbol : RENRINEX_GameObject
    {
        private RENRINEX_GameLevel mLevel;
        private Sound mCollisionSound;

        public RENRINEX_Symbol(Vector3 newPosition, RENRINEX_GameLevel level) : base(newPosition, "renrinex_logo.x", "")
        {
            mLevel = level;
            reset();

            mCollisionSound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("renrinex.wav");
        }

        public override void update(float elapsedTime, Matrix parentTransformation)
        {
            if (RENRINEX_Game.PlayerPos.Z > position.Z + 1000)
            {
                mLevel.removeSymbol(this);
                return;
            }
            else if (RENRINEX_Game.PlayerPos.Z > position.Z - 125 && RENRINEX_Game.PlayerPos.Z < position.Z + 125 &&
                RENRINEX_Game.PlayerPos.X > position.X - 125 && RENRINEX_Game.PlayerPos.X < position.X + 125)
            {
                // Collecting counts the symbol, plays its sound, removes it from the level and
                // flashes both sides of the HUD light blue for 0.5 seconds.
                RENRINEX_Game.numSymbols++;
                mCollisionSound.Play();
                mLevel.removeSymbol(this);

                RENRINEX_Hud.mFlashLeftColor = new ColorValue(0.4f, 0.4f, 1f);
                RENRINEX_Hud.mFlashLeftTime = 0.5f;
                RENRINEX_Hud.mFlashRightColor = RENRINEX_Hud.mFlashLeftColor;
                RENRINEX_Hud.mFlashRightTime = 0.5f;
            }
            else
            {
                yAngle += 100 * elapsedTime;
                base.update(elapsedTime, parentTransformation);
            }
        }

        public override void render()
        {

            // Full white emissive shows material 0 at full brightness whatever lights are set.
            mMeshReference.mMeshMaterials[0].EmissiveColor = new ColorValue(1f, 1f, 1f, 1f);
            base.render();
        }
    }
}
