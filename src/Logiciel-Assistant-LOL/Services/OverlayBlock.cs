namespace Logiciel_Assistant_LOL.Services
{
    public enum OverlayBlock
    {
        GoldDiff,
        EnemyTracker,
        Todo,
        Stats,
        Comeback,
        PathList,
        ItemBuild,
    }
}
