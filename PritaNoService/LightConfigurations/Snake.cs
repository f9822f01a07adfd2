/*
 * Runs a band of colors[1] over a background of colors[0] along the lights, one step per call,
 * backwards when invertDirection is set. A shared 100-step timer is sampled at offsets per light
 * and per group, and ComputeSnakeIndividual turns each sample into a color with ten-step fades at
 * both edges of the band.
 */
using PritaNo;
using PritaNoService;

namespace PritaNoService.LightConfigurations
{
    class Snake : LightControl
    {
        public override string effectType { get; set; } = "Snake";
        public override string displayName { get; set; } = "Snake";
        private int timer = 0;
        public bool invertDirection = false;

        public override Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            int fadeTime = 10;
            int animationLength = 100;
            int spacing = 5;
            Color[] colors = new Color[3];
            // Each group is shifted 15 steps, the span of its three lights, so the band runs on
            // across groups: groupIndex 2 at timer 90 gives (90 + 30) % 100 = 20, and its lights
            // sample 20, 25 and 30.
            int snakeTime = ((timer + (groupIndex * spacing * 3)) % animationLength);

            colors[0] = ComputeSnakeIndividual(fadeTime, animationLength, snakeTime);
            colors[1] = ComputeSnakeIndividual(fadeTime, animationLength, (snakeTime + spacing) % animationLength);
            colors[2] = ComputeSnakeIndividual(fadeTime, animationLength, (snakeTime + (2 * spacing)) % animationLength);

            if (invertDirection)
            {
                timer--;
            } else
            {
                timer++;
            }

            // timer is pulled back into 0..99 after every step; going below zero would make
            // snakeTime negative, since C# % keeps the sign of a negative left operand.
            if (timer < 0)
            {
                timer += animationLength;
                return colors;
            }

            if (timer >= animationLength)
            {
                timer -= animationLength;
            }

            return colors;
        }

        /// <summary>
        /// With the values passed in, positions 0-9 fade from colors[0] toward colors[1], 10-49
        /// hold colors[1], 50-59 fade back, and 60-99 hold colors[0].
        /// </summary>
        private Color ComputeSnakeIndividual(int fadeTime, int animationLength, int lightTime)
        {
            if (lightTime < fadeTime) { return getColorBetween(colors[0], colors[1], (float)lightTime / fadeTime); }

            if (lightTime < (animationLength / 2)) { return colors[1]; }

            if (lightTime < ((animationLength / 2) + fadeTime)) { return getColorBetween(colors[1], colors[0], (float)(lightTime - (animationLength / 2)) / fadeTime); }

            return colors[0];
        }
    }
}
