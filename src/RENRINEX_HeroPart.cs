/*
 * A fragment of the broken craft that spins and flies outward, then removes itself from the level
 * once the player has passed it. The constructor picks a random size, spin and velocity and starts
 * the piece partway along its path, and update moves it each frame and rebuilds its world matrix.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;


using F = System.Windows.Forms;

namespace IxveNix
{
	class RENRINEX_HeroPart : RENRINEX_GameObject
	{

		RENRINEX_GameLevel mLevel;

		public float mScale=1.5f;
		
		// rotation values
		float drX;
		float drY;
		float drZ;

		// speed values
		float mvX;
		float mvY;
		float mvZ;

		float MAXSPEED=1000f;

		public RENRINEX_HeroPart(Vector3 newPosition, string mesh, RENRINEX_GameLevel level) : base(newPosition, mesh, "")
		{
			mLevel = level;

			mScale = (float) RENRINEX_Game.Rand.NextDouble() +0.75f;
			drX    = (float) RENRINEX_Game.Rand.NextDouble()*55;
			drY    = (float) RENRINEX_Game.Rand.NextDouble()*55;
			drZ    = (float) RENRINEX_Game.Rand.NextDouble()*55;

			// X and Y speeds fall between -1000 and 1000, while Z is always between 2500 and 5500,
			// so every piece moves toward positive Z.
			mvX  = (float) (RENRINEX_Game.Rand.NextDouble()*MAXSPEED*2-MAXSPEED);
			mvY  = (float) (RENRINEX_Game.Rand.NextDouble()*MAXSPEED*2-MAXSPEED);
			mvZ  = (float) (RENRINEX_Game.Rand.NextDouble()*MAXSPEED*3+MAXSPEED*2.5f);

			// environment offset
			position.X+=mvX/5;
			position.Y+=mvY/5;
			position.Z+=mvZ/5;


			reset();
		}

		public override void update(float elapsedTime, Matrix parentTransformation)
		{ 

			if (RENRINEX_Game.PlayerPos.Z>position.Z+1000) { mLevel.removePart(this); return; }
			
			xAngle+=drX*elapsedTime;
			yAngle+=drY*elapsedTime;
			zAngle+=drZ*elapsedTime;

			position.X+=mvX*elapsedTime;
			position.Y+=mvY*elapsedTime;
			position.Z+=mvZ*elapsedTime;

		
			transformation  = Matrix.RotationY( (float) (Math.PI)*yAngle/180.0f );
			transformation *= Matrix.RotationX( (float) (Math.PI)*xAngle/180.0f );
			transformation *= Matrix.RotationZ( (float) (Math.PI)*zAngle/180.0f );
			transformation *= Matrix.Scaling(mScale,mScale,mScale);
			transformation *= Matrix.Translation( position.X, position.Y, position.Z );
		}	

	}
}
