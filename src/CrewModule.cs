/*
 * Base class for drawable modules. Init stores the area size and the random source, which
 * subclasses then use in their Update and Draw overrides.
 */
using System;
using System.Drawing;

namespace DaldeLia.NightCrew
{
    internal abstract class CrewModule
    {
        protected int Width, Height;
        protected Random RandomSource;

        public virtual void Init(int w, int h, Random rng)
        {
            Width = w; Height = h; RandomSource = rng;
        }

        public abstract void Update(float dt, float time);

        public abstract void Draw(Graphics g);

        public abstract string Name { get; }
    }
}
