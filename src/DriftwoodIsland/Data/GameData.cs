using System;
using System.Collections.Generic;

namespace DriftwoodIsland.Data
{
    [Serializable]
    public class GameData
    {
        public World World = new World();
        public Tutorial Tutorial = new Tutorial();
        public List<Resource> Resources = new List<Resource>();
        public List<Resource> Currencies = new List<Resource>();
        public List<Explore> Explores = new List<Explore>();
        public List<Want> Wants = new List<Want>();
    }

    [Serializable]
    public class World
    {
        public bool UseEssence;
        public bool UseNewBuyerPack;
    }

    [Serializable]
    public class Tutorial
    {
        public bool Enabled;
    }
}
