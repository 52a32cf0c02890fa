/*
 * Wraps a loaded XNA model with a position, rotation and scale, and caches the absolute bone
 * transforms once at construction. Draw gives each mesh's effects a bone-and-world matrix plus the
 * caller's view and projection. The constructor also merges every mesh's bounding sphere into one
 * model-space sphere, which the BoundingSphere property moves into world space on each read.
 * SetModelEffect swaps the effects that Draw later fills in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MyGame
{
    public class CModel
    {
        private Vector3 Position;
        private Vector3 Rotation;
        private Vector3 Scale;
        private Model Model;

        private Matrix[] modelTransforms;
        private BoundingSphere boundingSphere;

        public CModel(Model Model, Vector3 Position, Vector3 Rotation, Vector3 Scale, GraphicsDevice graphicsDevice)
        {
            this.Model = Model;
            // Sized to the bone count so mesh.ParentBone.Index indexes it directly; absolute
            // transforms already fold in each bone's parents, and since they are taken only here,
            // bone changes made after construction are not seen.
            modelTransforms = new Matrix[Model.Bones.Count];
            Model.CopyAbsoluteBoneTransformsTo(modelTransforms);

            this.Position = Position;
            this.Rotation = Rotation;
            this.Scale = Scale;

            foreach (ModelMesh mesh in Model.Meshes)
            {
                BoundingSphere transformed = mesh.BoundingSphere.Transform(modelTransforms[mesh.ParentBone.Index]);
                // The first mesh seeds the sphere and later ones are merged into it; with no
                // meshes the sphere stays the default one at the origin.
                boundingSphere = mesh == Model.Meshes[0] ? transformed : BoundingSphere.CreateMerged(boundingSphere, transformed);
            }
        }

        public BoundingSphere BoundingSphere
        {
            // Recomputed on every read, so it follows the current placement; e.g. scale 50 at
            // (100,0,0) gives center*50 + (100,0,0) and radius*50.
            get { return boundingSphere.Transform(World); }
        }

        private Matrix World
        {
            get
            {
                // Row-vector order: scale about the model's origin, then rotate (yaw from
                // Rotation.Y, pitch from X, roll from Z), then translate.
                return Matrix.CreateScale(Scale) *
                    Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z) *
                    Matrix.CreateTranslation(Position);
            }
        }

        public void SetModelEffect(Effect effect, bool CopyEffect)
        {
            foreach (ModelMesh mesh in Model.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = CopyEffect ? effect.Clone() : effect;
        }

        public void Draw(Matrix View, Matrix Projection, Vector3 CameraPosition)
        {
            Matrix baseWorld = World;

            foreach (ModelMesh mesh in Model.Meshes)
            {
                Matrix localWorld = modelTransforms[mesh.ParentBone.Index] * baseWorld;

                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    Effect effect = meshPart.Effect;
                    effect.Parameters["World"].SetValue(localWorld);
                    effect.Parameters["View"].SetValue(View);
                    effect.Parameters["Projection"].SetValue(Projection);
                    // A missing parameter indexes to null, so CameraPosition is set only on
                    // effects that declare it, while World, View and Projection must exist.
                    if (effect.Parameters["CameraPosition"] != null)
                        effect.Parameters["CameraPosition"].SetValue(CameraPosition);
                }

                mesh.Draw();
            }
        }
    }
}
