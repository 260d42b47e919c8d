/*
 * A menu logo that turns steadily about its vertical axis; each update lowers yAngle by 45 degrees
 * per second of elapsed time and rebuilds the matrix.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;


using F = System.Windows.Forms;

namespace IxveNix
{
	class RENRINEX_MenuLogo : RENRINEX_GameObject
	{

		float StepRotationValue=45; // degrees per second
		public float scale = 1f;

		public RENRINEX_MenuLogo(Vector3 newPosition) : base(newPosition, "renrinex_logo_main.x", "")
		{
			yAngle = 0;
		}

		public override void update(float elapsedTime, Matrix parentTransformation)
		{		

			// At 0.016 seconds per frame this turns the logo 0.72 degrees.
			yAngle-=StepRotationValue*elapsedTime;		
		
			// Scaling comes first so that the later translation is not scaled.
			transformation  = Matrix.Scaling(scale,scale,scale);
			transformation *= Matrix.RotationY( (float) (Math.PI)*yAngle/180.0f );
			transformation *= Matrix.RotationZ( (float) (Math.PI)*zAngle/180.0f );
			transformation *= Matrix.RotationX( (float) (Math.PI)*xAngle/180.0f );
			transformation *= Matrix.Translation( position.X, position.Y, position.Z );
		}

	}
}
