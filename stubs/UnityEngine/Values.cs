// A stand-in for the Unity engine: values, maths, time, input, application, audio and logging.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }

        public override string ToString()
        {
            return $"({x:F2}, {y:F2})";
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        /// <summary>Degrees, applied about z, then x, then y.</summary>
        public static Quaternion Euler(Vector3 euler)
        {
            float h = MathF.PI / 360f;
            float cx = MathF.Cos(euler.x * h), sx = MathF.Sin(euler.x * h);
            float cy = MathF.Cos(euler.y * h), sy = MathF.Sin(euler.y * h);
            float cz = MathF.Cos(euler.z * h), sz = MathF.Sin(euler.z * h);
            return new Quaternion
            {
                x = sx * cy * cz + cx * sy * sz,
                y = cx * sy * cz - sx * cy * sz,
                z = cx * cy * sz - sx * sy * cz,
                w = cx * cy * cz + sx * sy * sz,
            };
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0f, 1f);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        public static int FloorToInt(float f)
        {
            return (int)MathF.Floor(f);
        }

        public static int CeilToInt(float f)
        {
            return (int)MathF.Ceiling(f);
        }

        public static float Sin(float f)
        {
            return MathF.Sin(f);
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>Both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * (random.Next(int.MaxValue) / (float)(int.MaxValue - 1));
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return random.Next(minInclusive, maxExclusive);
        }
    }

    /// <summary>Set by the engine for each frame.</summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Advances by each frame's deltaTime. Unity's fixedTime moves in fixedDeltaTime steps, at
        /// FixedUpdate.
        /// </summary>
        public static float fixedTime { get; internal set; }
    }

    public static class Input
    {
        /// <summary>True during the one frame after a key is pressed.</summary>
        public static bool anyKeyDown { get; internal set; }
    }

    public static class Application
    {
        public static bool runInBackground { get; set; }

        public static void Quit()
        {
            // Only sets a flag and returns, so the frame in progress runs on. In Unity a built
            // player closes, and the editor ignores the call.
            Engine.HasQuit = true;
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        /// <summary>There is no sound device: an audible clip is written as a line of output.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (volume * AudioListener.volume > 0)
            {
                Console.WriteLine("(sound: " + clip.name + ")");
            }
        }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
