// Stand-in for UnityEngine.Video.VideoPlayer: no picture; it plays when enabled (playOnAwake); while playing, time advances with game
// time and loopPointReached is raised when it reaches length.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        public double length { get; set; } = 10.0;
        public double time { get; set; }
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public bool playOnAwake { get; set; } = true;

        void OnEnable()
        {
            if (playOnAwake) Play();
        }

        void OnDisable() => isPlaying = false;

        public void Play() => isPlaying = true;
        public void Stop() { isPlaying = false; time = 0; }

        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time >= length)
            {
                if (!isLooping) isPlaying = false;
                loopPointReached?.Invoke(this);
                if (isLooping && time >= length) time = 0;
            }
        }
    }
}
