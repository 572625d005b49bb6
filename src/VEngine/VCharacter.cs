/*
 * Loads a model through the content manager, hands its parts the given effect and plays its clips
 * through a single AnimationController. The constructor must run first, and SetAnimation must be
 * called before UpdateIsAnimating, because the controller is only built by the first SetAnimation.
 * The two Set methods write the camera, light and shadow-map values into the effect, and each one
 * picks the technique again. As a result, a change to RenderDepth takes effect only at the next
 * call to either of them. The effect's state is left for the next draw to use.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xclna.Xna.Animation;

namespace ShadowMap.VEngine
{
    /// <summary>
    /// An animated model drawn with the skin effect: one clip plays at a time, looping or once.
    /// </summary>
    public class VCharacter
    {
        private Game game;
        private Effect effect;
        private ModelAnimator animator;
        private AnimationController controller;
        /// <summary>
        /// Holds the soft flag from the last SetLightWorldViewProjection call, so that
        /// SetViewProjectionTrapezoidal picks the same shadow technique again.
        /// </summary>
        private bool soft;

        /// <summary>
        /// Set while a clip chosen by the game (an attack or a jump) plays.
        /// </summary>
        public bool IsAnimating;
        /// <summary>
        /// Draw into the shadow map rather than into the scene.
        /// </summary>
        public bool RenderDepth;

        public VCharacter(Game game, GraphicsDevice device, ContentManager content, Effect effect, string modelName)
        {
            this.game = game;
            this.effect = effect;
            Model model = content.Load<Model>(modelName);
            VModelHelper.ChangeModelEffect(device, model, effect);
            this.animator = new ModelAnimator(game, model);
        }

        public ModelAnimator Animator { get { return this.animator; } }

        //-----------------------------------------------------------------------------
        // Procedure: SetAnimation
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Starts the named clip; the clip already playing is left running.
        /// </summary>
        public void SetAnimation(string name, bool loop)
        {
            AnimationInfo clip = this.animator.Animations[name];
            // The controller is created on the first call only; later calls change its source in
            // place.
            if (this.controller == null) {
                this.controller = new AnimationController(this.game, clip);
            } else if (this.controller.AnimationSource != clip || !this.controller.IsRunning) {
                this.controller.AnimationSource = clip;
            }
            // Looping is set on every call, so a repeated call with the same running clip can
            // switch looping on or off without reassigning the clip.
            this.controller.IsLooping = loop;
        }

        //-----------------------------------------------------------------------------
        // Procedure: UpdateIsAnimating
        //-----------------------------------------------------------------------------
        public void UpdateIsAnimating()
        {
            // Clears IsAnimating once the controller has stopped and never sets it. The controller
            // is null until SetAnimation has run.
            if (!this.controller.IsRunning) {
                this.IsAnimating = false;
            }
        }

        //-----------------------------------------------------------------------------
        // Procedure: SetViewProjectionTrapezoidal
        //-----------------------------------------------------------------------------
        public void SetViewProjectionTrapezoidal(Matrix view, Matrix projection, Matrix trapezoidal)
        {
            this.effect.Parameters["View"].SetValue(view);
            this.effect.Parameters["Projection"].SetValue(projection);
            this.effect.Parameters["Trapezoidal"].SetValue(trapezoidal);
            SelectTechnique();
        }

        //-----------------------------------------------------------------------------
        // Procedure: SetLightWorldViewProjection
        //-----------------------------------------------------------------------------
        public void SetLightWorldViewProjection(Matrix lightWorldViewProjection, Texture2D shadowMap,
            Texture2D penumbraMap, Texture2D intensityMap, bool soft)
        {
            this.effect.Parameters["LightWorldViewProjection"].SetValue(lightWorldViewProjection);
            this.effect.Parameters["ShadowMap"].SetValue(shadowMap);
            this.effect.Parameters["PenumbraMap"].SetValue(penumbraMap);
            this.effect.Parameters["IntensityMap"].SetValue(intensityMap);
            this.soft = soft;
            SelectTechnique();
        }

        private void SelectTechnique()
        {
            // RenderDepth takes precedence: a depth pass always uses SkinDepth. Otherwise soft
            // picks SkinSoftShadow and hard picks SkinHardShadow.
            string technique = this.RenderDepth ? "SkinDepth" : this.soft ? "SkinSoftShadow" : "SkinHardShadow";
            this.effect.CurrentTechnique = this.effect.Techniques[technique];
        }
    }
}
