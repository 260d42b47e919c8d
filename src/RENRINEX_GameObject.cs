/*
 * Represents a scene object with a position, Euler angles in degrees, an optional mesh and an
 * optional animation, plus sphere and point collision tests. Objects built from names register
 * those names with the level's mesh and animation holders at construction and fetch the actual
 * references only in reset, so reset must run before render or update can use them. Objects built
 * from a direct reference skip that lookup because their names stay empty. Each update rebuilds
 * the world matrix from the object's own rotation and position combined with the parent's matrix
 * and hands it to the animation, and getTransformationMatrix exposes it for child objects.
 */
using System;

using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.AudioVideoPlayback;

namespace IxveNix
{
    /// <summary>
    /// Subclasses override reset, render, update and getTransformationMatrix, and the base versions
    /// handle only the mesh and animation references.
    /// </summary>
    public class RENRINEX_GameObject
    {
        /// <summary>
        /// Prepares object with referencing name, to load the according mesh from the mesh holder on reset.
        /// </summary>
        /// <param name="newPosition">Initial position.</param>
        /// <param name="meshName">Name referrencing the mesh.</param>
        /// <param name="animationName">Name referrencing the animation.</param>
        public RENRINEX_GameObject(Vector3 newPosition, string meshName, string animationName)
        {
            // setup position of object

            position = new Vector3(newPosition.X, newPosition.Y, newPosition.Z);

            // remember name instead of direct reference

            mMeshName = meshName;

            // check for empty string (for objects without mesh)

            if (mMeshName != "")
            {
                // prepare object's mesh in the horde

                RENRINEX_BaseLevel.mLevelMeshHolder.addMesh(mMeshName);
            }

            // remember name instead of direct reference

            mAnimationName = animationName;

            // check for empty string (for objects without animation)

            if (mAnimationName != "")
            {
                // prepare animation in the horde

                RENRINEX_BaseLevel.mLevelAnimationHolder.addAnimation(mAnimationName);
            }

            // not rotated yet

            xAngle = yAngle = zAngle = 0;
        }
        /// <summary>
        /// Assumes a mesh already exists and set a direct references to it.
        /// </summary>
        /// <param name="newPosition">Initial position.</param>
        /// <param name="newMeshreference">Direct reference to mesh.</param>
        public RENRINEX_GameObject(Vector3 newPosition, RENRINEX_Mesh newMeshreference)
        {
            // setup position of object

            position = new Vector3(newPosition.X, newPosition.Y, newPosition.Z);

            // remember direct reference

            mMeshReference = newMeshreference;

            // not rotated yet

            xAngle = yAngle = zAngle = 0;
        }
        /// <summary>
        /// Assumes an aninmation already exists and set a direct references to it.
        /// </summary>
        /// <param name="newPosition">Initial position.</param>
        /// <param name="newAnimationReference">Direct reference to animation.</param>
        public RENRINEX_GameObject(Vector3 newPosition, Animation newAnimationReference)
        {
            // setup position of object

            position = new Vector3(newPosition.X, newPosition.Y, newPosition.Z);

            // remember direct reference

            mAnimationReference = newAnimationReference;

            // not rotated yet

            xAngle = yAngle = zAngle = 0;
        }
        /// <summary>
        /// Fetches mesh and animation referencing their names in the hordes.
        /// </summary>
        public virtual void reset()
        {
            // check for empty string (see constructor)

            if (mMeshName != "")
            {
                // get reference from mesh horde

                mMeshReference = RENRINEX_BaseLevel.mLevelMeshHolder.getMesh(mMeshName);
            }

            // check for empty string (see constructor)

            if (mAnimationName != "")
            {
                // get reference from animation horde

                mAnimationReference = RENRINEX_BaseLevel.mLevelAnimationHolder.getAnimation(mAnimationName);
            }
        }
        /// <summary>
        /// Displays gameObject's mesh, to be refined in specific classes.
        /// </summary>
        public virtual void render()
        {
            // check for null-ptr

            if (mMeshReference != null)
            {
                // render mesh

                mMeshReference.render();
            }

            // check for null-ptr

            if (mAnimationReference != null)
            {
                // Animation

                mAnimationReference.render();
            }
        }
        /// <summary>
        /// Updates mesh of gameObject, to be refined in specific classes.
        /// </summary>
        /// <param name="elapsedTime">Time interval from previous call.</param>
        /// <param name="parentTransformation">Transformation matrix from parent object.</param>
        public virtual void update(float elapsedTime, Matrix parentTransformation)
        {
            // rotate object

            setupTransformationMatrix(parentTransformation);

            // check for null-ptr

            if (mAnimationReference != null)
            {
                // update animation

                mAnimationReference.update(elapsedTime, transformation);
            }
        }
        /// <summary>
        /// Performs own rotation and translation and then multiplies the parent's transformation.
        /// </summary>
        private void setupTransformationMatrix(Matrix parentTransformation)
        {
            // rotatation around local coordinates system

            transformation = Matrix.RotationY((float)Math.PI * yAngle / 180.0f);
            // Direct3D multiplies row vectors on the left, so this product applies the Y rotation
            // first, then Z, then X, then the translation, then the parent's transform. Changing
            // the order changes the resulting orientation and placement. Angles are in degrees, so
            // 90 becomes PI/2 radians.
            transformation *= Matrix.RotationZ((float)Math.PI * zAngle / 180.0f);
            transformation *= Matrix.RotationX((float)Math.PI * xAngle / 180.0f);

            // set position

            transformation *= Matrix.Translation(position.X, position.Y, position.Z);

            // recursively return complete transformation

            transformation *= parentTransformation;
        }
        /// <summary>
        /// Returns transformation matrix of gameObject. Recursively used with setupTransformationMatix() for child elements.
        /// </summary>
        /// <returns>Transformation matrix of gameObject.</returns>
        public virtual Matrix getTransformationMatrix()
        {
            // Returns the matrix built by the latest update; before the first update it is the
            // zero matrix from the field initializer.
            return transformation;
        }
        /// <summary>
        /// Returns true if the gameObject passed intersects with the calling.
        /// </summary>
        /// <param name="gO">GameObject to test against.</param>
        /// <returns>Returns a bool indicating success.</returns>
        public bool collision(RENRINEX_GameObject gO)
        {
            // get distance

            double distance = Microsoft.DirectX.Vector3.Length(
                Microsoft.DirectX.Vector3.Subtract(position, gO.position));

            // add radii to get collision-distance

            double collisionDistance = mRadius + gO.mRadius;

            // if..

            if (distance < collisionDistance)
            {
                // collision..

                return true;
            }

            // Reached when the centres are at least the sum of the radii apart, because the test
            // is strict: radii 1 and 2 at distance 3 give false, and at 2.9 give true. The test
            // reads the position fields directly, not the parent-transformed positions, and since
            // mRadius starts at 0, objects whose radius is never set never collide.
            return false;
        }
        /// <summary>
        /// Returns true if the two gameObjects collide. (Maximum = 2 radii).
        /// </summary>
        /// <param name="gO1">First gameObject.</param>
        /// <param name="gO2">Second gameObject.</param>
        /// <returns>Returns a bool indicating success.</returns>
        public static bool collision(RENRINEX_GameObject gO1, RENRINEX_GameObject gO2)
        {
            // get distance

            double distance = Microsoft.DirectX.Vector3.Length(
                Microsoft.DirectX.Vector3.Subtract(gO1.position, gO2.position));

            // add radii to get collision-distance

            double collisionDistance = gO1.mRadius + gO2.mRadius;

            // if..

            if (distance < collisionDistance)
            {
                // collision..

                return true;
            }

            // Same sphere test as the instance overload with both objects passed in, so swapping
            // the arguments gives the same result.
            return false;
        }
        /// <summary>
        /// Treats two points as colliding when their full three-dimensional distance is at most
        /// 0.0001.
        /// </summary>
        public static bool collision(Vector3 position1, Vector3 position2)
        {
            double maximumRange = .0001;

            // get distance

            double distance = Microsoft.DirectX.Vector3.Length(
                Microsoft.DirectX.Vector3.Subtract(position1, position2));


            // Uses > so a distance of exactly 0.0001 still counts as a collision.
            if (distance > maximumRange)
            {
                // no collision..

                return false;
            }

            return true;
        }

        public static bool collisionTwoD(Vector3 position1, Vector3 position2)
        {
            // Vector3 is a value type, so zeroing Z changes only these local copies and the
            // caller's vectors keep their Z. The test then compares X and Y only, so (1,2,5) and
            // (1,2,-3) collide.
            position1.Z = position2.Z = 0;
            
            double maximumRange = .0001;

            // get distance

            double distance = Microsoft.DirectX.Vector3.Length(
                Microsoft.DirectX.Vector3.Subtract(position1, position2));


            if (distance > maximumRange)
            {
                // no collision..

                return false;
            }

            return true;
        }

        /// <summary>
        /// Position relative to the parent; setupTransformationMatrix uses it for the translation,
        /// and the collision tests read it directly.
        /// </summary>
        public Vector3 position;
        /// <summary>
        /// Rotation angles in degrees about the local axes, applied in the order Y, then Z, then X.
        /// </summary>
        public float xAngle;
        public float yAngle;
        public float zAngle;
        /// <summary>
        /// World matrix rewritten on every update; it starts as the zero matrix.
        /// </summary>
        public Matrix transformation = new Matrix();
        /// <summary>
        /// Set either by the direct-reference constructor or by reset from mMeshName, and render
        /// skips the mesh while it is null.
        /// </summary>
        protected RENRINEX_Mesh mMeshReference;
        protected Animation mAnimationReference;
        /// <summary>
        /// Sphere radius for collision tests; nothing here assigns it, so it stays 0 unless a
        /// subclass sets it.
        /// </summary>
        protected double mRadius;
        /// <summary>
        /// An empty name marks an object without a holder mesh, so reset leaves mMeshReference as
        /// the constructor set it.
        /// </summary>
        protected string mMeshName = "";
        protected string mAnimationName = "";
        /// <summary>
        /// Static, so one holder is shared by every game object.
        /// </summary>
        public static RENRINEX_MeshHolder staticMeshHolder;
        /// <summary>
        /// Random Number generator.
        /// </summary>
        public static Random rnd = new Random();
    }
}
