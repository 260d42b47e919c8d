/*
 * Spins a pickup each frame and, when the player's ship is within 125 units of it on both X and Z,
 * sets the ship's fuel to 1.0, plays a sound and flashes both HUD sides amber for half a second.
 * It also flags itself for removal once it is more than 250 units behind the player on Z. update
 * only sets the flag, and deleteMe reads it.
 */
namespace IxveNix
{
	using System.Windows.Forms;
	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;

	/// <summary>
	/// Spinning pickup that refills the player's fuel
	/// </summary>
	class RENRINEX_BonusFuel : RENRINEX_GameObject
	{
		private RENRINEX_PlayerShip mPlayer;
		/// <summary>
		/// Once set, nothing in this class resets it.
		/// </summary>
		private bool mDeleteMe;
		private Sound mCollisionSound;

		/// <summary>
		/// RENRINEX_BonusFuel constructor
		/// </summary>
		public RENRINEX_BonusFuel( Vector3 newPosition, RENRINEX_PlayerShip ship ) : base( newPosition, "afterburn.x", "" )
		{
			xAngle = 45.0f;
			mPlayer = ship;
			mDeleteMe = false;
			mCollisionSound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound( "fuel.wav" );
		}


		public override void update( float elapsedTime, Matrix parentTransformation )
		{
			mMeshReference.mMeshMaterials[0].EmissiveColor = new ColorValue( 0.8f, 0.8f, 0.8f );
			// Turns per second, scaled by frame time.
			yAngle += 100.0f * elapsedTime;
			xAngle += 50.0f * elapsedTime;

			//check for collision
			if( mPlayer.position.Z > position.Z - 125.0f && mPlayer.position.Z < position.Z + 125.0f &&
				mPlayer.position.X > position.X - 125.0f && mPlayer.position.X < position.X + 125.0f )
			{
				mPlayer.mFuel = 1.0f;
				mCollisionSound.Play();
				RENRINEX_Hud.mFlashLeftColor = new ColorValue( 1.0f, 0.8f, 0.0f );
				RENRINEX_Hud.mFlashLeftTime = 0.5f;
				RENRINEX_Hud.mFlashRightColor = RENRINEX_Hud.mFlashLeftColor;
				RENRINEX_Hud.mFlashRightTime = 0.5f;
				mDeleteMe = true;
			}

			//check if we are behind the player
			if( position.Z < mPlayer.position.Z - 250.0f )
			{
				// For example, a pickup at Z 100 is flagged once the player's Z passes 350.
				mDeleteMe = true;
			}

			//call base class
			base.update( elapsedTime, parentTransformation );
		}


		public bool deleteMe()
		{
			return( mDeleteMe );
		}
	}
}
