// Replacement for the XNA Animation Component Library (Xclna.Xna.Animation), which no registry
// serves: written from its callers. A ModelAnimator draws a model at its World and knows the model's
// clips by name; an AnimationController, a game component, runs one clip by the game's elapsed time,
// looping it or stopping at its end.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Xclna.Xna.Animation
{
    public class AnimationInfo
    {
        public AnimationInfo(string name, TimeSpan duration)
        {
            this.Name = name;
            this.Duration = duration;
        }

        public string Name { get; private set; }
        public TimeSpan Duration { get; private set; }
    }

    public class ModelAnimator
    {
        private Model model;
        private Dictionary<string, AnimationInfo> animations = new Dictionary<string, AnimationInfo>();

        public ModelAnimator(Game game, Model model)
        {
            this.model = model;
            this.World = Matrix.Identity;
            Dictionary<string, TimeSpan> clips = model.Tag as Dictionary<string, TimeSpan>;
            if (clips != null) {
                foreach (KeyValuePair<string, TimeSpan> clip in clips) {
                    this.animations.Add(clip.Key, new AnimationInfo(clip.Key, clip.Value));
                }
            }
        }

        public Matrix World { get; set; }

        /// <summary>
        /// The model's clips by name.
        /// </summary>
        public Dictionary<string, AnimationInfo> Animations { get { return this.animations; } }

        public void Draw(GameTime gameTime)
        {
            foreach (ModelMesh mesh in this.model.Meshes) {
                foreach (Effect effect in mesh.Effects) {
                    effect.Parameters["World"].SetValue(this.World);
                }
                mesh.Draw();
            }
        }
    }

    public class AnimationController : GameComponent
    {
        private AnimationInfo animationSource;

        public AnimationController(Game game, AnimationInfo animationSource) : base(game)
        {
            this.AnimationSource = animationSource;
            game.Components.Add(this);
        }

        /// <summary>
        /// Setting a clip starts it from its beginning.
        /// </summary>
        public AnimationInfo AnimationSource
        {
            get { return this.animationSource; }
            set { this.animationSource = value; this.ElapsedTime = TimeSpan.Zero; }
        }

        public bool IsLooping { get; set; }
        public TimeSpan ElapsedTime { get; private set; }

        /// <summary>
        /// False once a clip that does not loop has reached its end.
        /// </summary>
        public bool IsRunning
        {
            get { return this.IsLooping || this.ElapsedTime < this.animationSource.Duration; }
        }

        public override void Update(GameTime gameTime)
        {
            TimeSpan elapsed = this.ElapsedTime + gameTime.ElapsedGameTime;
            TimeSpan duration = this.animationSource.Duration;
            if (elapsed >= duration) {
                elapsed = this.IsLooping && duration > TimeSpan.Zero ? TimeSpan.FromTicks(elapsed.Ticks % duration.Ticks) : duration;
            }
            this.ElapsedTime = elapsed;
        }
    }
}
