/// <summary>
/// A closed set of achievements: the constructor is private, so the static fields here are the only
/// instances, and each carries its platform ID made from a shared prefix and a suffix.
/// CompletePacks is indexed by pack number from 0, and
/// AchievementManager.UpdateCollectionAchievements maps pack i to element i, so the pack count may
/// not exceed its four entries.
/// </summary>
public class DBSAchievement
{
    private const string Prefix = "com.examplegame.dustbunnysweep.";

    public static DBSAchievement HoleInOne = new DBSAchievement(Prefix + "holeinone");
    public static DBSAchievement LastLevelNoUndo = new DBSAchievement(Prefix + "lastlevelnoundo");
    public static DBSAchievement LookAtCredits = new DBSAchievement(Prefix + "lookatcredits");
    public static DBSAchievement OpenSocial = new DBSAchievement(Prefix + "opensocial");
    public static DBSAchievement Regurgitate = new DBSAchievement(Prefix + "regurgitate");
    public static DBSAchievement RestartLevel = new DBSAchievement(Prefix + "restartlevel");

    //one for finishing every level of each pack, by pack index
    public static DBSAchievement[] CompletePacks = {
        new DBSAchievement(Prefix + "completepack1"),
        new DBSAchievement(Prefix + "completepack2"),
        new DBSAchievement(Prefix + "completepack3"),
        new DBSAchievement(Prefix + "completepack4"),
    };

    public string ID { get; private set; }

    private DBSAchievement(string id) {
        ID = id;
    }
}
