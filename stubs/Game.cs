// Stand-in for the game's classes (namespace Il2Cpp) and its IL2CPP list type: the world's heroes, sects and
// areas as the mod reads and writes them, the game controller, the big map and the hero detail panel, which
// print what the game would show. The world is loaded from JSON by the host.
using System.Runtime.CompilerServices;

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
}

namespace Il2Cpp
{
    using Il2CppSystem.Collections.Generic;

    public class HeroData
    {
        public int heroID { get; set; }
        public string heroName { get; set; }
        public int belongForceID { get; set; }
        public int heroForceLv { get; set; }
        public bool isLeader { get; set; }
        public bool recruitAble { [MethodImpl(MethodImplOptions.NoInlining)] get; set; }
        public bool loveAble { [MethodImpl(MethodImplOptions.NoInlining)] get; set; }
        public bool speHero { [MethodImpl(MethodImplOptions.NoInlining)] get; set; }

        /// <summary>The sect whose forceID is belongForceID, or null.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ForceData GetForce(bool includeServant) =>
            GameController.Instance?.worldData?.Forces?.Find(force => force.forceID == belongForceID);
    }

    public class ForceData
    {
        public int forceID { get; set; }
        public string forceName { get; set; }
        public string forceStyle { get; set; }
        public int forceLv { get; set; }
        public int leader { get; set; }
        public string color { get; set; }
        public int mainAreaID { get; set; }
        public List<int> ownAreasID { get; set; }
        public List<int> ownHeros { get; set; }
        public List<int> heroLvNum { get; set; }
        public List<float> resourceStore { get; set; }
        public List<float> resourceChange { get; set; }
        public int totalSalary { get; set; }
        public int totalPopulation { get; set; }
    }

    public class AreaData
    {
        public int areaID { get; set; }
        public string areaName { get; set; }
        public int belongForceID { get; set; }
        public float people { get; set; }
    }

    public class WorldData
    {
        public List<HeroData> Heros { get; set; }
        public List<ForceData> Forces { get; set; }
        public List<AreaData> Areas { get; set; }

        public HeroData Player() => GetHero(0);

        public HeroData GetHero(int heroID) => Heros?.Find(hero => hero.heroID == heroID);
    }

    public class GameController
    {
        public static GameController Instance;

        public WorldData worldData;
        public AreaData playerArea;

        public void PlayerEnterArea(AreaData area, bool immediately)
        {
            playerArea = area;
            System.Console.WriteLine($"EnterArea: {area.areaID} {area.areaName}");
        }
    }

    public class BigMapController
    {
        public static BigMapController Instance;

        public void Refresh()
        {
            foreach (var area in GameController.Instance.worldData.Areas)
            {
                System.Console.WriteLine($"Map: {area.areaID} {area.areaName} force={area.belongForceID}");
            }
        }
    }

    public class HeroDetailController
    {
        /// <summary>The game's NPC panel; it reads the hero through the getters the mod patches.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowHeroDetail(HeroData targetHero)
        {
            System.Console.WriteLine($"HeroDetail: {targetHero.heroName} force={targetHero.GetForce(false)?.forceName} " +
                $"lv={targetHero.heroForceLv} leader={targetHero.isLeader} recruitAble={targetHero.recruitAble} " +
                $"loveAble={targetHero.loveAble} speHero={targetHero.speHero}");
        }
    }
}
