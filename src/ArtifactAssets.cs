using System.Collections.Generic;

namespace Alritix.AOM
{
    public static class ArtifactAssets
    {
        // Moe spirits: 020 adds to the FP of a duel won, 021 of a duel lost, 022 shortens the
        // wait before the next challenge.
        public static readonly ArtifactVG MoeSpirit020 = new ArtifactVG("MS020", 10, 2, 0.01, 0.05);
        public static readonly ArtifactVG MoeSpirit021 = new ArtifactVG("MS021", 10, 2, 0.01, 0.05);
        public static readonly ArtifactVG MoeSpirit022 = new ArtifactVG("MS022", 10, 3, 0.05, 0.05);

        public static readonly List<ArtifactVG> Artifacts = new List<ArtifactVG>
        {
            new ArtifactVG("AR001", 25, 1, 0.1, 0.1),
            new ArtifactVG("AR002", 10, 2, 0.15, 0.2),
            new ArtifactVG("AR030", 1, 3, 0.05, 0.25)
        };
    }
}
