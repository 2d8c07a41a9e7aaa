/*
 * Loads a music WAV at startup; Loop sets it as the stream and starts playback.
 */
using Godot;

public partial class soundController : AudioStreamPlayer
{
    public AudioStreamWav audioLoop;
    public override void _Ready()
    {
        base._Ready();
        
        audioLoop = GD.Load<AudioStreamWav>("res://Assets/sounds/music/Phat Phrog Studios - In The Drift - Loop.wav");
        
    }
    public void Loop(){
        Stream = audioLoop;
		Playing = true;
    }
}
