/*
 * Moves a point along a curved path from CurveStart to CurveEnd over Duration, exposing Position
 * and Progress. Tick adds time and derives progress from timer over duration, which is 1 when the
 * duration is 0. It then evaluates Catmull-Rom with the control point as both outer points, so the
 * path passes through start at progress 0 and end at 1 and bends according to the control point.
 * Every setter calls Tick(0), so Position and Progress reflect the new value immediately.
 */
using Microsoft.Xna.Framework;
using Paris;

namespace CalteRia.Effects
{
    public class SplinePositionTween
    {
        private Vector3 _curveStart;
        private Vector3 _curveEnd;
        private Vector3 _curveControl;

        private float _timer;
        private float _duration;
        
        private float _progress;
        private Vector3 _position;

        public SplinePositionTween() {}

        public Vector3 CurveStart { 
            get
            {
                return _curveStart;
            } 
            set {
                _curveStart = value;
                Tick(0);
            }
        }

        public Vector3 CurveEnd { 
            get
            {
                return _curveEnd;
            } 
            set {
                _curveEnd = value;
                Tick(0);
            }
        }

        public Vector3 CurveControl { 
            get
            {
                return _curveControl;
            } 
            set {
                _curveControl = value;
                Tick(0);
            }
        }

        public float Timer { 
            get
            {
                return _timer;
            } 
            set {
                _timer = value;
                Tick(0);
            }
        }

        public float Duration { 
            get
            {
                return _duration;
            } 
            set {
                _duration = value;
                Tick(0);
            }
        }

        public Vector3 Position => _position;
        public float Progress => _progress;
        public bool Finished => Progress >= 1.0f;

        public void Start(Vector3 start, Vector3 end, Vector3 control, float duration) {
            _curveStart = start;
            _curveEnd = end;
            _curveControl = control;
            _timer = 0;
            _duration = duration;

            Tick(0);
        }

        public void Stop() {
            // Only the timer jumps to the end here. Progress, Position and Finished are recomputed
            // on the next Tick or setter call.
            _timer = _duration;
        }

        public void Tick(float deltaTime) {
            _timer += deltaTime;
            // For example, a timer of 0.3 with a duration of 1.2 gives progress 0.25.
            _progress = _duration != 0 ? ParisMath.Clamp(_timer / _duration) : 1.0f;
            _position = Vector3.CatmullRom(_curveControl, _curveStart, _curveEnd, _curveControl, _progress);
        }
    }
}
