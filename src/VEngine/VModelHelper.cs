using System;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.VEngine
{
    public static class VModelHelper
    {
        //-----------------------------------------------------------------------------
        // Procedure: ChangeModelEffect
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Every part of the model draws with the effect from now on.
        /// </summary>
        public static void ChangeModelEffect(GraphicsDevice device, Model model, Effect effect)
        {
            foreach (ModelMesh mesh in model.Meshes) {
                foreach (ModelMeshPart part in mesh.MeshParts) {
                    part.Effect = effect;
                }
            }
        }
    }
}
