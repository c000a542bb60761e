/*
 * Wraps a native timeline track pointer together with its builder; code in the same assembly can
 * read the track pointer back.
 */
namespace BranoVio
{
	public class TimelineTrack
	{
		private unsafe IAMTimelineTrack* mTrack;
		private unsafe TimelineBuilder* mTimelineBuilder;

		internal unsafe TimelineTrack(IAMTimelineTrack* pTrack, TimelineBuilder* pTimelineBuilder)
		{
			mTrack = pTrack;
			mTimelineBuilder = pTimelineBuilder;
		}

		internal unsafe IAMTimelineTrack* _getInternalObj()
		{
			return mTrack;
		}
	}
}
