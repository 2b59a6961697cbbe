// Stand-in for the media player behind Subtitle.PlayerInterface (a renderer and device that is not
// rebuilt here): it writes each call it gets with its position on standard output, keeps the
// annotations it is given and raises its events where someone listens.
using System;
using System.Collections.Generic;
using NCommon;

namespace Subtitle
{
    public class ConsolePlayer : PlayerInterface
    {
        private List<IPlayerAnnotation> m_Annotations = new List<IPlayerAnnotation>();
        private long m_Position;

        public event delegatePlayerPositionChanged OnPlayerPositionChanged;
        public event delegateAnnotationListComplete OnAnnotationListComplete;
        public event delegateAnnotationsUpdated OnAnnotationsUpdated;

        public void SetSubtitleAnnotations(List<IPlayerAnnotation> a_Annotations)
        {
            this.m_Annotations = new List<IPlayerAnnotation>(a_Annotations);
            Console.WriteLine("SetSubtitleAnnotations " + this.m_Annotations.Count + " at " + this.m_Position);
            if (this.OnAnnotationsUpdated != null)
            {
                this.OnAnnotationsUpdated();
            }
        }

        public void QuerySubtitleAnnotations()
        {
            Console.WriteLine("QuerySubtitleAnnotations at " + this.m_Position);
            if (this.OnAnnotationListComplete != null)
            {
                this.OnAnnotationListComplete(new List<IPlayerAnnotation>(this.m_Annotations));
            }
        }

        public void PlayerPlay(long a_StartPosition)
        {
            this.m_Position = a_StartPosition;
            Console.WriteLine("PlayerPlay at " + this.m_Position);
            if (this.OnPlayerPositionChanged != null)
            {
                this.OnPlayerPositionChanged(this.m_Position);
            }
        }

        public void PlayerStop()
        {
            Console.WriteLine("PlayerStop at " + this.m_Position);
        }
    }
}
