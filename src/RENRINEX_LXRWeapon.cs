/*
 * A single laser shot fired from one of two side guns. It starts offset from the firing position,
 * flies along +Z and removes itself from its level when its lifetime runs out or mDelete is set.
 * All shots share one static texture and vertex buffer, which must be assigned before any shot
 * draws. render draws that quad with alpha blending and then restores the blend and lighting
 * states.
 */
using System;


using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.AudioVideoPlayback;



namespace IxveNix
{
    public class RENRINEX_LXRWeapon : RENRINEX_GameObject
    {
        /// <summary>
        /// Set from outside to mark a hit; the next update removes the shot and plays the hit sound
        /// if life remains.
        /// </summary>
        public bool mDelete;
        /// <summary>
        /// 14500 units per second; over the 1.75 s lifetime a shot travels about 25375 units,
        /// within the 30000 far plane.
        /// </summary>
        private float SPEED = (14.5f * 1000);
        private float mLifeTime = 1.75f;
        public static Texture mTexWeapon;
        public static VertexBuffer mVertWeapon;
        private float mDeltaX = 47.5f;
        private float mDeltaY = 47.5f;

        private RENRINEX_GameLevel mLevel;

        Sound mHitSound = null;

        public RENRINEX_LXRWeapon(Vector3 newPosition, float bank, bool left,RENRINEX_GameLevel level): base(newPosition, "", "")
        {
            mLevel = level;

            // Example: bank 0 gives an X offset of 47.5 and a Y offset of 0, while bank π/2 gives
            // about 0 and 47.5, so the gun pair turns with the bank angle.
            mDeltaX *= (float)Math.Cos(bank);
            mDeltaY *= (float)Math.Sin(bank);

            mHitSound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("hit.wav");


            // Left and right shots mirror each other about the firing position; both start 4.641
            // below it and 14.016 ahead in Z.
            if (left)
            {
                position.X -= mDeltaX;
                position.Y = (position.Y - 4.641f) + mDeltaY;
                position.Z += 14.016f;

            }
            else
            {
                position.X += mDeltaX;
                position.Y = (position.Y - 4.641f) - mDeltaY;
                position.Z += 14.016f;
            }
        }
       
        //Render:
        //Overview: this is the main render function that draws the shot
        //with alpha blending and then restores the render states
        public override void render()
        {
            Project.MyDevice.RenderState.AlphaBlendEnable = true;
            Project.MyDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            Project.MyDevice.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            Project.MyDevice.RenderState.Lighting = false;
            Project.MyDevice.SetTexture(0, mTexWeapon);
            Project.MyDevice.TextureState[0].ColorOperation = TextureOperation.Modulate;
            Project.MyDevice.TextureState[0].ColorArgument1 = TextureArgument.Diffuse;
            Project.MyDevice.TextureState[0].ColorArgument2 = TextureArgument.TextureColor;
            Project.MyDevice.TextureState[0].AlphaOperation = TextureOperation.Modulate;
            Project.MyDevice.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;
            Project.MyDevice.TextureState[0].AlphaArgument2 = TextureArgument.TextureColor;

            Project.MyDevice.SetStreamSource(0, mVertWeapon, 0);
            Project.MyDevice.VertexFormat = CustomVertex.PositionColoredTextured.Format;
            Project.MyDevice.Transform.World = getTransformationMatrix();
            // Two triangles in a fan make one quad from four vertices.
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
            // Blend and lighting are restored so that later draws are neither blended nor unlit.
            Project.MyDevice.RenderState.AlphaBlendEnable = false;
            Project.MyDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            Project.MyDevice.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            Project.MyDevice.RenderState.Lighting = true;


        }

        public override void update(float elapsedTime, Matrix parentTransformation)
        {
            mLifeTime -= elapsedTime;
            //Move the projectile forward
            position.Z += SPEED * elapsedTime;
            base.update(elapsedTime, parentTransformation);
            
            if (mLifeTime < 0 || mDelete)
            {
                // Only a hit before expiry plays the sound; a shot that simply times out is
                // removed silently.
                if (mDelete && mLifeTime > 0)
                {
                    mHitSound.Play();
                }
                mLevel.removeShot(this);
            }

        }
    }
}
