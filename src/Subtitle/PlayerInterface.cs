/*
 * Defines the contract between the subtitle editor and a media player: the editor sets or queries
 * annotations and starts or stops playback, while the player reports position changes, completed
 * annotation lists and annotation updates through events.
 */
using System.Collections.Generic;

namespace Subtitle
{
    public delegate void delegatePlayerPositionChanged(long currentPos);
    public delegate void delegateAnnotationListComplete(List<NCommon.IPlayerAnnotation> annotations);
    public delegate void delegateAnnotationsUpdated();

    public interface PlayerInterface
    {
        void SetSubtitleAnnotations(List<NCommon.IPlayerAnnotation> a_Annotations);
        void QuerySubtitleAnnotations();

        void PlayerPlay(long a_StartPosition);
        void PlayerStop();


        event delegatePlayerPositionChanged OnPlayerPositionChanged;
        event delegateAnnotationListComplete OnAnnotationListComplete;
        event delegateAnnotationsUpdated OnAnnotationsUpdated;
    }
}
