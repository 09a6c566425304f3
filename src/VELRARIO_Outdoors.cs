/*
 * Animates a side-scrolling outdoor scene with sky, sun, clouds, birds, swaying flowers, fireflies
 * and ground, plus a synthesized wind sound. Run builds the world once with GenerateTerrain, then
 * each frame UpdateEnvironment advances the shared static state (elapsed time, camera offset, sun
 * position, wind) before the draw calls read it. Plants, clouds and birds keep world X coordinates
 * and are drawn at X minus CameraOffset, while the sun and fireflies live in screen coordinates.
 * Wind strength drives both plant sway and the loudness of WindWaveProvider, which plays in the
 * background until Exit disposes it; CheckForExit turns true once SceneElapsedTime reaches
 * SCENE_DURATION.
 */
using System;
using System.Collections.Generic;
using NAudio.Wave;

namespace VELRARIO
{
    class VELRARIO_Outdoors
    {
        /// <summary>
        /// One generator shared by the scene and by the Bird, Cloud and Plant constructors, so all
        /// random placement draws from the same sequence.
        /// </summary>
        private static Random Random = new Random();
        private static List<Plant> Plants = new List<Plant>();
        private static List<Particle> Particles = new List<Particle>();
        private static List<Firefly> Fireflies = new List<Firefly>();
        private static List<Cloud> Clouds = new List<Cloud>();
        private static List<Bird> Birds = new List<Bird>();

        /// <summary>
        /// Recomputed every frame from WindPhase; two sines of amplitude 5 and 2 keep it within
        /// [-7, 7].
        /// </summary>
        private static double WindStrength = 0;
        private static double WindPhase = 0;
        /// <summary>
        /// World-to-screen shift for plants, clouds, birds and the ground: screenX = worldX -
        /// CameraOffset.
        /// </summary>
        private static double CameraOffset = 0;
        private static double SceneElapsedTime = 0;
        /// <summary>
        /// Camera pan in pixels per second; it also sets the spread of bird speeds.
        /// </summary>
        private static double PANNING_SPEED = 30;
        /// <summary>
        /// At 30 pixels per second over 35 seconds the camera travels 1050 pixels, which is the
        /// extra world width GenerateTerrain fills beyond the first screen.
        /// </summary>
        private static double SCENE_DURATION = 35.0;
        /// <summary>
        /// Sun position is in screen coordinates; GenerateTerrain sets X to 225 and
        /// UpdateEnvironment moves it left.
        /// </summary>
        private static double SunX = 0;
        private static double SunY = 5;
        private static double SunRadius = 7;
        private static Color32 SunCoreColor = new Color32(249, 241, 165);
        private static Color32 SunGlowColor = new Color32(193, 156, 000);

        private static int PLANT_COUNT = 200;
        private static int CLOUD_COUNT = 25;
        private static int BIRD_COUNT = 20;

        /// <summary>
        /// Created in Run and disposed in Exit; the null-conditional calls cover frames before
        /// creation.
        /// </summary>
        private static WindSoundGenerator? WindSound;

        public static void Run()
        {
            // Must run before the loop, because every draw call iterates lists it fills.
            GenerateTerrain();
            WindSound = new WindSoundGenerator();
            // Fireflies are placed in screen space within the top 60% of the frame, with Z depth
            // from 0 to 50.
            for (int i = 0; i < 15; i++)
            {
                Fireflies.Add(new Firefly
                {
                    X = Random.NextDouble() * Framebuffer.Width,
                    Y = Random.NextDouble() * (Framebuffer.Height * 0.6),
                    Z = Random.NextDouble() * 50,
                    GlowPhase = Random.NextDouble() * Math.PI * 2,
                    WanderPhase = Random.NextDouble() * Math.PI * 2
                });
            }
            // This loop never returns by itself: SceneControl.EndFrame ends the scene once
            // CheckForExit returns true. The draw order matters because later calls paint over
            // earlier ones.
            while (true)
            {
                SceneControl.StartFrame();
                UpdateEnvironment();
                DrawSky();
                DrawSun();
                UpdateClouds();
                UpdateBirds();
                UpdatePlants();
                UpdateParticles();
                UpdateFireflies();
                DrawGround();
                SceneControl.EndFrame();
            }
        }

        /// <summary>
        /// Fills the plant, cloud and bird lists with random placements across the whole width the
        /// camera will pass.
        /// </summary>
        private static void GenerateTerrain()
        {
            SunX = 225;
            // Equals PANNING_SPEED times SCENE_DURATION (30 × 35), so the scattered objects cover
            // everything the camera reaches before the scene ends.
            double worldWidth = 1050;
            double totalWidth = Framebuffer.Width + worldWidth;
            for (int i = 0; i < PLANT_COUNT; i++)
            {
                double x = Random.NextDouble() * totalWidth;
                // Plants are rooted on the ground line, so their stems grow from the soil.
                double y = GetGroundHeight(x);
                Plants.Add(new Plant(x, y, Random.Next(2)));
            }
            for (int i = 0; i < CLOUD_COUNT; i++)
            {
                double x = Random.NextDouble() * totalWidth;
                // Cloud tops range from -5 to 10, so some clouds start partly above the frame and
                // are clipped when drawn.
                double y = -5 + Random.NextDouble() * 15;
                double width = 15 + Random.NextDouble() * 70;
                double height = 4 + Random.NextDouble() * 15;
                double speed = 2  + Random.NextDouble() * 13;
                Clouds.Add(new Cloud(x, y, width, height, speed));
            }
            int rightFlyingBirds = 10;
            for (int i = 0; i < rightFlyingBirds; i++)
            {
                // Right-flying birds start in [-1050, 0), left of the first screen, so they fly in
                // from the left edge.
                double x = -worldWidth + (Random.NextDouble() * worldWidth);
                double y = 5 + (Random.NextDouble() * 44);
                // Speeds of 50 to 80 pixels per second exceed the 30 pixel-per-second pan, so
                // birds move across the view in both directions.
                double speed = 50 + (Random.NextDouble() * PANNING_SPEED);
                Birds.Add(new Bird(x, y, speed, 0)); // Direction 0: Right
            }
            int leftFlyingBirds = BIRD_COUNT - rightFlyingBirds;
            for (int i = 0; i < leftFlyingBirds; i++)
            {
                // Left-flying birds start anywhere in [0, 4200), so some are still off to the
                // right when the scene ends.
                double x = Random.NextDouble() * worldWidth * 4;
                double y = 5 + (Random.NextDouble() * 44);
                double speed = 50 + (Random.NextDouble() * PANNING_SPEED);
                Birds.Add(new Bird(x, y, speed, 1)); // Direction 1: Left
            }
        }

        /// <summary>
        /// World-space ground line: 90 plus two sine waves gives heights between 75 and 105; at x =
        /// 0 it is exactly 90. Plants and DrawGround both use it, so stems stay rooted on the drawn
        /// ground.
        /// </summary>
        private static double GetGroundHeight(double x)
        {
            return 90 + Math.Sin(x * 0.01) * 10 + Math.Sin(x * 0.03) * 5;
        }

        private static void UpdateEnvironment()
        {
            // DeltaTime is the frame's time step; this counter is what CheckForExit compares
            // against SCENE_DURATION.
            SceneElapsedTime += SceneControl.DeltaTime;
            CameraOffset += SceneControl.DeltaTime * PANNING_SPEED;
            // The sun drifts left at a quarter of the pan speed (7.5 px/s): from 225 it reaches
            // -37.5 after 35 seconds, past DrawSun's cutoff of -27, so it sets before the scene
            // ends.
            SunX -= SceneControl.DeltaTime * PANNING_SPEED * 0.25;
            WindPhase += SceneControl.DeltaTime * 0.5;
            WindStrength = Math.Sin(WindPhase) * 5 + Math.Sin(WindPhase * 2.3) * 2;
            // Dividing the absolute wind by 10 maps [-7, 7] to an audio strength of 0 to 0.7.
            WindSound?.Update(Math.Abs(WindStrength) / 10);
        }

        /// <summary>
        /// Fills only the top 65% of rows, the band the sun, clouds and birds are clipped to.
        /// </summary>
        private static void DrawSky()
        {
            Color32 skyColor = new Color32(135, 206, 255);
            for (int y = 0; y < Framebuffer.Height * 0.65; y++)
            {
                for (int x = 0; x < Framebuffer.Width; x++)
                {
                    Framebuffer.SetPixel(x, y, skyColor);
                }
            }
        }

        private static void DrawSun()
        {
            // Skips all work once the sun and a 20-pixel margin are fully off either side of the
            // screen.
            if (SunX < -SunRadius - 20 || SunX > Framebuffer.Width + SunRadius + 20) return;
            int centerX = (int)SunX;
            int centerY = (int)SunY;
            // The glow ring reaches 40% past the core: radius 7 gives a glow radius of 9.8.
            double glowRadius = SunRadius * 1.4;
            for (int y = (int)(centerY - glowRadius); y <= (int)(centerY + glowRadius); y++)
            {
                for (int x = (int)(centerX - glowRadius); x <= (int)(centerX + glowRadius); x++)
                {
                    double distance = Math.Sqrt((x - centerX) * (x - centerX) + (y - centerY) * (y - centerY));
                    if (x >= 0 && x < Framebuffer.Width && y >= 0 && y < Framebuffer.Height * 0.65)
                    {
                        if (distance <= SunRadius)
                        {
                            Framebuffer.SetPixel(x, y, SunCoreColor);
                        }
                        else if (distance <= glowRadius)
                        {
                            // Fade runs from 1 at the core edge to 0 at the glow edge; distance
                            // 8.4 gives (8.4 - 7) / 2.8 = 0.5, so fade is 0.5.
                            double fade = 1.0 - ((distance - SunRadius) / (glowRadius - SunRadius));
                            byte r = (byte)(SunGlowColor.r * fade);
                            byte g = (byte)(SunGlowColor.g * fade);
                            byte b = (byte)(SunGlowColor.b * fade);
                            // Only pixels with fade above 0.4 are painted, so the visible glow
                            // stops near distance 8.68 and the rest of the ring keeps the sky
                            // color.
                            if (fade > 0.4)
                            {
                                Framebuffer.SetPixel(x, y, new Color32(r, g, b));
                            }
                        }
                    }
                }
            }
        }

        private static void UpdateClouds()
        {
            foreach (var cloud in Clouds)
            {
                // Clouds move only while within a 200-pixel margin of the view; those farther away
                // hold their world position until the camera nears them.
                double cloudScreenX = cloud.X - CameraOffset;
                if (cloudScreenX >= -cloud.Width - 200 && cloudScreenX <= Framebuffer.Width + 200)
                {
                    // Drifting left in world space on top of the camera pan makes a cloud cross
                    // the screen at Speed + 30 pixels per second.
                    cloud.X -= SceneControl.DeltaTime * cloud.Speed;
                    DrawCloud(cloud);
                }
            }
        }

        /// <summary>
        /// A cloud is a set of filled circles offset from its origin; blobs drawn later paint over
        /// earlier ones where they overlap.
        /// </summary>
        private static void DrawCloud(Cloud cloud)
        {
            double screenX = cloud.X - CameraOffset;
            foreach (var blob in cloud.Blobs)
            {
                double blobX = screenX + blob.X;
                double blobY = cloud.Y + blob.Y;
                for (int y = (int)(blobY - blob.Radius); y <= (int)(blobY + blob.Radius); y++)
                {
                    for (int x = (int)(blobX - blob.Radius); x <= (int)(blobX + blob.Radius); x++)
                    {
                        double distance = Math.Sqrt(((x - blobX) * (x - blobX)) + ((y - blobY) * (y - blobY)));
                        if (distance <= blob.Radius && x >= 0 && x < Framebuffer.Width && y >= 0 && y < Framebuffer.Height * 0.65)
                        {
                            Color32 cloudColor;
                            // Three shade rings: white inside 30% of the radius, light gray to
                            // 70%, dark gray to the edge.
                            if (distance < blob.Radius * 0.3) cloudColor = new Color32(255, 255, 255);
                            else if (distance < blob.Radius * 0.7) cloudColor = new Color32(204, 204, 204);
                            else cloudColor = new Color32(118, 118, 118);
                            Framebuffer.SetPixel(x, y, cloudColor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plants hold no changing state; the sway is recomputed from time and wind each frame.
        /// </summary>
        private static void UpdatePlants()
        {
            foreach (var plant in Plants)
            {
                DrawPlant(plant);
            }
        }

        private static void DrawPlant(Plant plant)
        {
            // Wind scales the sway by 1 + 0.2 × WindStrength, a factor from -0.4 to 2.4, so strong
            // negative wind flips the sway direction. Height / MaxHeight is 1 because the
            // constructor sets both equal.
            double sway = Math.Sin(plant.SwayPhase + SceneControl.ElapsedTime * 2 + WindPhase) * ((WindStrength * 0.2) + 1) * (plant.Height / plant.MaxHeight);
            double screenX = plant.X - CameraOffset;
            if (screenX < -10 || screenX > Framebuffer.Width + 10) return;
            for (int h = 0; h < plant.Height; h++)
            {
                // Squaring the height fraction makes the stem bend quadratically: the root never
                // moves, the midpoint shifts a quarter of the sway and the tip nearly the full
                // amount.
                double hOffset = sway * (h / plant.Height) * (h / plant.Height);
                int pixelX = (int)(screenX + hOffset);
                // Screen Y grows downward, so subtracting h builds the stem upward from its root.
                int pixelY = (int)(plant.Y - h);
                if (pixelX >= 0 && pixelX < Framebuffer.Width && pixelY >= 0 && pixelY < Framebuffer.Height)
                {
                    Framebuffer.SetPixel(pixelX, pixelY, plant.StemColor);
                }
            }
            if (plant.HasFlower && plant.Type != 2)
            {
                // The flower uses the full sway so it sits on the bent stem tip.
                int flowerX = (int)(screenX + sway);
                int flowerY = (int)(plant.Y - plant.Height);
                for (int j = 0; j < 5; j++)
                {
                    // Five petals evenly spaced on a radius-3 circle, turning slowly at 0.5
                    // radians per second.
                    double a = (j * Math.PI * 2 / 5) + SceneControl.ElapsedTime * 0.5;
                    int px = flowerX + (int)(Math.Cos(a) * 3);
                    int py = flowerY + (int)(Math.Sin(a) * 3);
                    if (px >= 0 && px < Framebuffer.Width && py >= 0 && py < Framebuffer.Height)
                    {
                        Framebuffer.SetPixel(px, py, plant.FlowerColor);
                    }
                }
                if (flowerX >= 0 && flowerX < Framebuffer.Width && flowerY >= 0 && flowerY < Framebuffer.Height)
                {
                    // The center pixel is drawn after the petals so it stays on top.
                    Framebuffer.SetPixel(flowerX, flowerY, new Color32(255, 200, 0));
                }
            }
        }

        private static void UpdateParticles()
        {
            // Removals are collected first because removing from a List inside its own foreach
            // throws an InvalidOperationException.
            List<Particle> toRemove = new List<Particle>();
            foreach (var p in Particles)
            {
                p.Life += SceneControl.DeltaTime;
                // Velocities are scaled by 10, so VX = 1 moves a particle 10 pixels per second.
                p.X += p.VX * SceneControl.DeltaTime * 10;
                p.Y += p.VY * SceneControl.DeltaTime * 10;
                int x = (int)p.X;
                int y = (int)p.Y;
                if (x >= 0 && x < Framebuffer.Width && y >= 0 && y < Framebuffer.Height)
                {
                    // Alpha falls from 1 to 0 over the particle's life and darkens the color
                    // toward black, with no blending against the background.
                    double alpha = 1.0 - (p.Life / p.MaxLife);
                    Color32 color = new Color32((byte)(p.Color.r * alpha), (byte)(p.Color.g * alpha), (byte)(p.Color.b * alpha));
                    Framebuffer.SetPixel(x, y, color);
                }
                if (p.Life > p.MaxLife || y > Framebuffer.Height)
                {
                    toRemove.Add(p);
                }
            }
            foreach (var p in toRemove)
            {
                Particles.Remove(p);
            }
        }

        private static void UpdateFireflies()
        {
            foreach (var f in Fireflies)
            {
                // Velocities come straight from the wander phase with different multipliers,
                // giving looping paths: VX within ±20, VY ±10 and VZ ±5 per second.
                f.WanderPhase += SceneControl.DeltaTime * 2;
                f.VX = Math.Sin(f.WanderPhase) * 20;
                f.VY = Math.Cos(f.WanderPhase * 1.3) * 10;
                f.VZ = Math.Sin(f.WanderPhase * 0.7) * 5;
                f.X += f.VX * SceneControl.DeltaTime;
                f.Y += f.VY * SceneControl.DeltaTime;
                f.Z += f.VZ * SceneControl.DeltaTime;
                // Fireflies wrap across the screen edges and ignore CameraOffset, so they stay in
                // view while the world scrolls.
                if (f.X < 0) f.X = Framebuffer.Width;
                if (f.X > Framebuffer.Width) f.X = 0;
                if (f.Y < 0) f.Y = Framebuffer.Height * 0.6;
                if (f.Y > Framebuffer.Height * 0.6) f.Y = 0;
                f.GlowPhase += SceneControl.DeltaTime * 3;
                // Glow cycles between 0 and 1, and a firefly is drawn only above 0.3, so it blinks
                // off for part of each cycle.
                double glowIntensity = (Math.Sin(f.GlowPhase) + 1) * 0.5;
                int x = (int)f.X;
                int y = (int)f.Y;
                // Depth dims distant fireflies: Z = 0 gives full brightness and Z = 50 half.
                double depth = 1 - (f.Z / 100);
                if (x >= 0 && x < Framebuffer.Width && y >= 0 && y < Framebuffer.Height && glowIntensity > 0.3)
                {
                    byte intensity = (byte)(255 * glowIntensity * depth);
                    Framebuffer.SetPixel(x, y, new Color32(intensity, intensity, 100));
                }
            }
        }

        /// <summary>
        /// A bird in world coordinates; Direction 0 flies right and 1 flies left.
        /// </summary>
        private class Bird
        {
            public double X, Y, VX, VY;
            public double WingPhase, FlightPhase;
            public int Size;
            public int WingType;
            public int Direction;
            public Color32 Color;
            public Bird(double x, double y, double speed, int direction)
            {
                X = x;
                Y = y;
                // Direction sets the sign of the horizontal speed.
                VX = speed * (direction == 0 ? 1 : -1);
                VY = 0;
                WingPhase = Random.NextDouble() * Math.PI * 2;
                FlightPhase = Random.NextDouble() * Math.PI * 2;
                // Size is 2 or 3, the body height in pixels and the wing flap amplitude.
                Size = 2 + Random.Next(2);
                WingType = Random.Next(2);
                Direction = direction;
                Color = new Color32(0, 0, 0);
            }
        }

        private static void UpdateBirds()
        {
            List<Bird> toRemove = new List<Bird>();
            // View bounds in world coordinates with a 200-pixel margin on each side.
            double viewLeft = CameraOffset - 200;
            double viewRight = CameraOffset + Framebuffer.Width + 200;
            foreach (var bird in Birds)
            {
                bird.X += bird.VX * SceneControl.DeltaTime;
                bool shouldRecycle = false;
                if (bird.Direction == 0)
                {
                    // A bird counts as gone only after passing the far side of the view in its
                    // direction of travel.
                    if (bird.X > viewRight) shouldRecycle = true;
                }
                else
                {
                    if (bird.X < viewLeft) shouldRecycle = true;
                }
                if (shouldRecycle)
                {
                    toRemove.Add(bird);
                    continue;
                }
                DrawBird(bird);
            }
            // Removed birds are not re-added anywhere in the scene, so the flock only shrinks
            // after GenerateTerrain.
            foreach (var bird in toRemove) Birds.Remove(bird);
        }

        private static void DrawBird(Bird bird)
        {
            double screenX = bird.X - CameraOffset;
            // Off-screen birds are skipped before WingPhase advances, so their flap pauses until
            // they return to view.
            if (screenX < -50 || screenX > Framebuffer.Width + 50) return;
            int centerX = (int)screenX;
            int centerY = (int)bird.Y;

            bird.WingPhase += SceneControl.DeltaTime * 8;
            // Flap offset swings within ±Size pixels at 8 radians per second.
            double wingFlap = Math.Sin(bird.WingPhase) * bird.Size;

            // Body
            for (int i = 0; i < bird.Size; i++)
            {
                int bodyX = centerX;
                int bodyY = centerY - i;

                if (bodyX >= 0 && bodyX < Framebuffer.Width && bodyY >= 0 && bodyY < Framebuffer.Height * 0.65)
                {
                    Framebuffer.SetPixel(bodyX, bodyY, bird.Color);
                }

                // Wings
                if (bird.WingType == 0) // V shape
                {
                    int wingRight = centerX + 1;
                    int wingLeft = centerX - 1;
                    // V shape: one wing pixel on each side of the body column, shifted vertically
                    // by the truncated flap.
                    int wingY = centerY - i + (int)wingFlap;

                    if (wingRight >= 0 && wingRight < Framebuffer.Width && wingY >= 0 && wingY < Framebuffer.Height * 0.65)
                    {
                        Framebuffer.SetPixel(wingRight, wingY, bird.Color);
                    }
                    if (wingLeft >= 0 && wingLeft < Framebuffer.Width && wingY >= 0 && wingY < Framebuffer.Height * 0.65)
                    {
                        Framebuffer.SetPixel(wingLeft, wingY, bird.Color);
                    }
                }
                else // M shape
                {
                    int wingLeft1 = centerX - 1;
                    int wingLeft2 = centerX - 2;
                    int wingY1 = centerY - i + (int)wingFlap;
                    // M shape: outer wing pixels move 70% as far as the inner ones, which bends
                    // each wing.
                    int wingY2 = centerY - i + (int)(wingFlap * 0.7);

                    if (wingLeft1 >= 0 && wingLeft1 < Framebuffer.Width && wingY1 >= 0 && wingY1 < Framebuffer.Height * 0.65)
                    {
                        Framebuffer.SetPixel(wingLeft1, wingY1, bird.Color);
                    }
                    if (wingLeft2 >= 0 && wingLeft2 < Framebuffer.Width && wingY2 >= 0 && wingY2 < Framebuffer.Height * 0.65)
                    {
                        Framebuffer.SetPixel(wingLeft2, wingY2, bird.Color);
                    }

                    int wingRight1 = centerX + 1;
                    int wingRight2 = centerX + 2;

                    if (wingRight1 >= 0 && wingRight1 < Framebuffer.Width && wingY1 >= 0 && wingY1 < Framebuffer.Height * 0.65)
                    {
                        Framebuffer.SetPixel(wingRight1, wingY1, bird.Color);
                    }
                    if (wingRight2 >= 0 && wingRight2 < Framebuffer.Width && wingY2 >= 0 && wingY2 < Framebuffer.Height * 0.65)
                    {
                        Framebuffer.SetPixel(wingRight2, wingY2, bird.Color);
                    }
                }
            }
        }

        /// <summary>
        /// Paints each column from the ground line to the bottom of the frame, sampling the ground
        /// at world X so the hills scroll with the camera.
        /// </summary>
        private static void DrawGround()
        {
            for (int x = 0; x < Framebuffer.Width; x++)
            {
                int groundY = (int)GetGroundHeight(x + CameraOffset);
                for (int y = groundY; y < Framebuffer.Height; y++)
                {
                    // Every 20 pixels below the surface darkens red by 30, green by 20 and blue by
                    // 10; 10 pixels down gives (86, 57, 28).
                    double depthFactor = (y - groundY) / 20.0;
                    byte r = (byte)(101 - depthFactor * 30);
                    byte g = (byte)(67 - depthFactor * 20);
                    byte b = (byte)(33 - depthFactor * 10);
                    Framebuffer.SetPixel(x, y, new Color32(r, g, b));
                }
            }
        }

        /// <summary>
        /// Blob count is 25 to 34, each blob offset inside the Width × Height box with radius 5 to
        /// 25, so the drawn cloud extends past that box by up to its largest radius.
        /// </summary>
        private class Cloud
        {
            public double X, Y, Width, Height, Speed;
            public List<CloudBlob> Blobs = new List<CloudBlob>();
            public Cloud(double x, double y, double width, double height, double speed)
            {
                X = x;
                Y = y;
                Width = width;
                Height = height;
                Speed = speed;
                int blobCount = 25 + Random.Next(10);
                for (int i = 0; i < blobCount; i++)
                {
                    Blobs.Add(new CloudBlob
                    {
                        X = Random.NextDouble() * width,
                        Y = Random.NextDouble() * height,
                        Radius = 5 + Random.NextDouble() * 20
                    });
                }
            }
        }

        private class CloudBlob
        {
            public double X, Y, Radius;
        }

        /// <summary>
        /// Type 0 grows 5 to 15 pixels tall with a yellow flower and type 1 grows 5 to 25 with a
        /// pink one; Height starts equal to MaxHeight and every plant gets a flower.
        /// </summary>
        private class Plant
        {
            public double X, Y, SwayPhase;
            public int Type;
            public Color32 StemColor, FlowerColor;
            public bool HasFlower;
            public double Height;
            public double MaxHeight;
            public Plant(double x, double y, int type)
            {
                X = x;
                Y = y;
                Type = type;
                SwayPhase = Random.NextDouble() * Math.PI * 2;
                HasFlower = true;
                switch (type)
                {
                    case 0:
                        MaxHeight = 5 + Random.NextDouble() * 10;
                        Height = MaxHeight;
                        StemColor = new Color32(50, 200, 50);
                        FlowerColor = new Color32(255, 255, 100);
                        break;
                    case 1:
                        MaxHeight = 5 + Random.NextDouble() * 20;
                        Height = MaxHeight;
                        StemColor = new Color32(100, 150, 50);
                        FlowerColor = new Color32(255, 100, 150);
                        break;
                }
            }
        }

        private class Particle
        {
            public double X, Y, VX, VY, Life, MaxLife;
            public int Type;
            public Color32 Color;
        }

        private class Firefly
        {
            public double X, Y, Z;
            public double VX, VY, VZ;
            public double GlowPhase, WanderPhase;
        }

        /// <summary>
        /// Owns the audio output device: the constructor starts playback immediately, Update
        /// forwards wind strength to the sample provider, and Dispose stops and releases the
        /// device.
        /// </summary>
        private class WindSoundGenerator
        {
            private WaveOutEvent waveOut;
            private WaveProvider16 waveProvider;
            private Random random;
            private double phase;
            private double windStrength;

            public WindSoundGenerator()
            {
                waveOut = new WaveOutEvent();
                random = new Random();
                phase = 0;
                windStrength = 0;
                waveProvider = new WindWaveProvider();
                waveOut.Init(waveProvider);
                waveOut.Play();
            }

            public void Update(double strength)
            {
                windStrength = strength;
                // The field is typed as the base provider, so the pattern match is needed to reach
                // SetWindStrength.
                if (waveProvider is WindWaveProvider wind)
                {
                    wind.SetWindStrength(strength);
                }
            }

            public void Dispose()
            {
                waveOut?.Stop();
                waveOut?.Dispose();
            }
        }

        /// <summary>
        /// Produces 44.1 kHz mono 16-bit samples that NAudio pulls by calling Read during playback.
        /// </summary>
        private class WindWaveProvider : WaveProvider16
        {
            private double windStrength;
            private double phase;
            private Random random = new Random();

            public WindWaveProvider() : base(44100, 1)
            {
            }

            public void SetWindStrength(double strength)
            {
                windStrength = strength;
            }

            public override int Read(short[] buffer, int offset, int count)
            {
                for (int i = 0; i < count; i++)
                {
                    double sample = 0;
                    // Constant offset present even with no wind; with windStrength 0 every sample
                    // is 0.15 × 8000 = 1200.
                    double baseSound = 0.15;
                    sample += baseSound;
                    // Phase grows 0.1 per sample, so this sine advances 0.001 radians per sample,
                    // about 7 cycles per second at 44.1 kHz.
                    double whistle = Math.Sin(phase * 0.01) * windStrength * 0.05;
                    sample += whistle;
                    // Random noise within ±0.1 × windStrength, at most ±0.07 at the top wind
                    // strength of 0.7.
                    double noise = (random.NextDouble() - 0.5) * windStrength * 0.2;
                    sample += noise;
                    // Slower sway at a quarter of the whistle's rate, about 1.75 cycles per
                    // second.
                    double waver = Math.Sin(phase * 0.0025) * windStrength * 0.15;
                    sample += waver;
                    sample = Math.Max(-1, Math.Min(1, sample));
                    // After clamping to [-1, 1], scaling by 8000 instead of 32767 keeps output
                    // near a quarter of full scale.
                    buffer[offset + i] = (short)(sample * 8000);
                    phase += 0.1;
                }
                // Always reporting the full count means the stream never signals its end, so
                // playback continues until the device is stopped.
                return count;
            }
        }

        /// <summary>
        /// Stops and releases the wind audio; without it the background playback keeps running
        /// after the scene.
        /// </summary>
        public static void Exit()
        {
            WindSound?.Dispose();
        }

        /// <summary>
        /// True once the scene has run SCENE_DURATION seconds of accumulated frame time.
        /// </summary>
        public static bool CheckForExit()
        {
            if (SceneElapsedTime >= SCENE_DURATION)
            {
                return true;
            }
            return false;
        }
    }
}
