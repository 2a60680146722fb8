namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The exhaust manifold of an engine layout. It leads the exhaust to its turbos as turboType
    /// says; in a staged layout the first turbo is the primary one, and the stage pipe fitted on
    /// the manifold holds the bypass valve that lets the secondary run above its boost limit.
    /// </summary>
    public class ExhaustManifold : VComp
    {
        public Motor.Distributions distribution;
        public TurboType turboType = TurboType.SINGLE;

        private bool byPassValve;
        private float bypassLimit = 0.7f;

        /// <summary>
        /// Whether the second stage takes exhaust; kept in the stage pipe when one is fitted.
        /// </summary>
        public bool StageByPassValve
        {
            get
            {
                StagePipe pipe = GetComponentInChildren<StagePipe>();
                return pipe != null ? pipe.byPassValve : byPassValve;
            }
            set
            {
                StagePipe pipe = GetComponentInChildren<StagePipe>();
                if (pipe != null)
                {
                    pipe.byPassValve = value;
                }
                byPassValve = value;
            }
        }

        /// <summary>
        /// Boost in bar above which the second stage opens: the stage pipe's limit when one is
        /// fitted.
        /// </summary>
        public float StageBypassLimit
        {
            get
            {
                StagePipe pipe = GetComponentInChildren<StagePipe>();
                return pipe != null ? pipe.bypassLimit : bypassLimit;
            }
        }

        public override void Init()
        {
            base.Init();
            Turbo[] turbos = GetComponentsInChildren<Turbo>(true);
            for (int i = 0; i < turbos.Length; i++)
            {
                turbos[i].Primary = turboType != TurboType.STAGED || i == 0;
            }
        }
    }
}
