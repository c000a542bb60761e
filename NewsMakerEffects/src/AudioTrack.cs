/*
 * Mutable record of one audio track's settings; volume starts at 1.
 */
namespace NewsMakerEffects
{
	public class AudioTrack
	{
		public string FileName="";
		public double duration=0;
		public bool IsBackgroundMusic=false;
		public double volume=1;

		public AudioTrack()
		{
		}
	}
}
