/// <summary>
/// Integer-backed enums shared across the game: dialogs, navigation inputs, combat states and
/// modes, level status and type, rewards, scenes, platforms, stat conditions and tile kinds. Every
/// member has an explicit number, so a stored or serialized value keeps its meaning only while
/// these numbers stay unchanged.
/// </summary>
[System.Serializable]
public enum InputDialog : int {
    FIRSTTIME = 0,
    LEGEND = 1,
    GOLDSTORE = 2,
    RBWINDOW = 3,
    ERROR = 4,
    MAINMENU = 5,
    MAP = 6,
    MAPLEVEL = 7,
    SOCIAL = 8,
    UPGRADE = 9,
    HERO = 10,
    STORE = 11,
    STOREPANEL = 12,
    FBREWARD = 13,
    BRIDGE = 14,
    DEBUG = 15,
    GAME = 16,
    CARD = 17,
    BUYPOWERUP = 18,
    OPTIONS = 19,
    PAUSE = 20,
    RESTART = 21,
    LEVELEND = 22,
    UNLOCK_VOUCHER = 23,
    CONTINUE = 24,
    QUIT = 25,
}
[System.Serializable]
public enum InputNavigation : int {
    ENTER = 0,
    CANCEL = 1,
    UP = 2,
    DOWN = 3,
    LEFT = 4,
    RIGHT = 5,
    SELECT = 6,
    START = 7,
}
[System.Serializable]
public enum M3AttackType : int {
    ATTACK_NORMAL = 0,
    ATTACK_INVULNERABLE = 1,
    ATTACK_DOT = 2,
    ATTACK_QTE = 3,
    ATTACK_NPC = 4,
}
[System.Serializable]
public enum M3BossMode : int {
    OFF = 0,
    ON = 1,
    VULNERABLE = 2,
}
[System.Serializable]
public enum M3BridgeTeamStatus : int {
    NEW = 0,
    STARTED = 1,
    COMPLETED = 2,
    FINAL = 3,
}
[System.Serializable]
public enum M3CellAction : int {
    CREATE = 0,
    UPDATE = 1,
    REMOVE = 2,
}
[System.Serializable]
public enum M3CellCategory : int {
    TYPE_NONE = 0,
    TYPE_BOSS = 1,
    TYPE_GATE = 2,
    TYPE_ICE = 3,
}
[System.Serializable]
public enum M3CombatPauseReason : int {
    START = 0,
    REVIVE = 1,
    CONTINUE = 2,
    SPAWN = 3,
    FPMODE = 4,
}
[System.Serializable]
public enum M3CombatState : int {
    Start = 0,
    Introduction = 1,
    /// <summary>
    /// Player phases take 2 to 7 and NPC phases 8 to 15, each a contiguous block; Pause and End
    /// come last at 16 and 17.
    /// </summary>
    PlayerStart = 2,
    PlayerWaitMatch = 3,
    PlayerTurn = 4,
    PlayerDelay = 5,
    PlayerCombat = 6,
    PlayerEnd = 7,
    NPCStart = 8,
    NPCStartDelay = 9,
    NPCUpdateNextAction = 10,
    NPCUpdateDelay = 11,
    NPCPick = 12,
    NPCTurn = 13,
    NPCDelay = 14,
    NPCEnd = 15,
    Pause = 16,
    End = 17,
}
[System.Serializable]
public enum M3LevelCon : int {
    TRIVIAL = 0,
    EASY = 1,
    NORMAL = 2,
    HARD = 3,
}
[System.Serializable]
public enum M3LevelStatus : int {
    /// <summary>
    /// OPEN is 0, which is also the default of an unassigned M3LevelStatus field.
    /// </summary>
    OPEN = 0,
    LOCKED = 1,
    NEED_ITEM = 2,
    NEED_WOOD = 3,
    NEED_STONE = 4,
    NEED_STAMINA = 5,
    NEED_GOLD = 6,
    NEED_FRIENDS = 7,
    NEED_LEVEL = 8,
    NEED_REGION = 9,
    NEED_REGION_BRIDGE = 10,
    NEED_DAILY = 11,
    NEED_STARS = 12,
    NEED_PIZZA = 13,
}
[System.Serializable]
public enum M3LevelType : int {
    NORMAL = 0,
    BOSS = 1,
    OUTPOST = 2,
    PRINCESS = 3,
    BONUS = 4,
}
[System.Serializable]
public enum MatchDirection : int {
    MATCH_HORIZONTAL = 0,
    MATCH_VERTICAL = 1,
    MATCH_CLICK = 2,
}
[System.Serializable]
public enum RewardType : int {
    WOOD = 0,
    GOLD = 1,
    KEYS = 2,
    STARS = 3,
    STAMINA = 4,
    MAXSTAMINA = 5,
    FREESTAMINA = 6,
    INFINITESTAMINA = 7,
    STARTINGCAKE = 8,
    FPATTACKS = 9,
    VOUCHER = 10,
    ITEM = 11,
    CONSUMABLE = 12,
}
[System.Serializable]
public enum SceneName : int {
    NONE = 0,
    MAP = 1,
    SOCIAL = 2,
    UPGRADE = 3,
    OPTIONS = 4,
    STORE = 5,
    SETTINGS = 6,
    TITLE = 7,
    VOUCHER = 8,
    CREDITS = 9,
    DEBUG = 10,
    EULA = 11,
    GAME = 12,
    LOADOUT = 13,
    MENU = 14,
    REWARD = 15,
    REGION_SELECT = 16,
    ACHIEVEMENTS = 17,
    PRIVACY = 18,
    LEGEND = 19,
    SUPPORT = 20,
}
[System.Serializable]
public enum ServerUserType : int {
    DORDAZO = 0,
    FACEBOOK = 1,
}
[System.Serializable]
public enum SocialPlatform : int {
    Undefined = 0,
    Facebook = 1,
    Psn = 2,
    /// <summary>
    /// Total equals the number of members before it (0 to 2), so it counts platforms rather than
    /// naming one.
    /// </summary>
    Total = 3,
}
[System.Serializable]
public enum StatsCondition : int {
    GREATER = 0,
    LESSER = 1,
    ADDITIVE = 2,
    OVERWRITE = 3,
}
[System.Serializable]
public enum StorePanelType : int {
    MENU = 0,
    STAMINA = 1,
    POWERUP = 2,
    BOOST = 3,
    GOLD = 4,
}
[System.Serializable]
public enum TileExit : int {
    EXIT_SCALEOUT = 0,
    EXIT_POP = 1,
    EXIT_POSITION = 2,
    EXIT_RESOURCE = 3,
    EXIT_CHANGE = 4,
    EXIT_NOTHING = 5,
}
[System.Serializable]
public enum TileMatchSpecial : int {
    /// <summary>
    /// SPECIAL_T and SPECIAL_L both hold 9, so they compare equal, cannot be told apart after a
    /// cast from int, and converting either to a string yields one shared name.
    /// </summary>
    SPECIAL_NONE = 0,
    SPECIAL_4 = 10,
    SPECIAL_5 = 38,
    SPECIAL_T = 9,
    SPECIAL_L = 9,
}
[System.Serializable]
public enum TileType : int {
    /// <summary>
    /// TILE_EMPTY is 99, outside the 0 to 41 span of the other tiles, while default(TileType) is 0,
    /// TILE_SWORD; a new field or array entry must be set to TILE_EMPTY explicitly to mean empty.
    /// </summary>
    TILE_EMPTY = 99,
    TILE_SWORD = 0,
    TILE_BOW = 1,
    TILE_BOMB = 2,
    TILE_HEAL = 3,
    TILE_CAKE = 4,
    TILE_WOOD = 5,
    TILE_STONE = 6,
    TILE_DEATH = 7,
    TILE_ASH = 8,
    TILE_WILD = 9,
    /// <summary>
    /// Super, T, L and mega tiles form blocks of seven, each listing sword, bow, bomb, heal, cake,
    /// wood, stone in the base order. For example, TILE_T_HEAL is 20, three past TILE_T_SWORD at
    /// 17, matching TILE_HEAL at 3.
    /// </summary>
    TILE_SUPER_SWORD = 10,
    TILE_SUPER_BOW = 11,
    TILE_SUPER_BOMB = 12,
    TILE_SUPER_HEAL = 13,
    TILE_SUPER_CAKE = 14,
    TILE_SUPER_WOOD = 15,
    TILE_SUPER_STONE = 16,
    TILE_T_SWORD = 17,
    TILE_T_BOW = 18,
    TILE_T_BOMB = 19,
    TILE_T_HEAL = 20,
    TILE_T_CAKE = 21,
    TILE_T_WOOD = 22,
    TILE_T_STONE = 23,
    TILE_L_SWORD = 24,
    TILE_L_BOW = 25,
    TILE_L_BOMB = 26,
    TILE_L_HEAL = 27,
    TILE_L_CAKE = 28,
    TILE_L_WOOD = 29,
    TILE_L_STONE = 30,
    TILE_MEGA_SWORD = 31,
    TILE_MEGA_BOW = 32,
    TILE_MEGA_BOMB = 33,
    TILE_MEGA_HEAL = 34,
    TILE_MEGA_CAKE = 35,
    TILE_MEGA_WOOD = 36,
    TILE_MEGA_STONE = 37,
    TILE_M5 = 38,
    TILE_PRINCESS = 39,
    TILE_CONSTRUCTION = 40,
    TILE_MEGA = 41,
    /// <summary>
    /// TILE_COUNT, 42, is one past TILE_MEGA at 41, the highest tile below 99.
    /// </summary>
    TILE_COUNT = 42,
}
[System.Serializable]
public enum TrophyCategory : int {
    ACHIEVEMENT = 0,
    DAILY_CHALLENGE = 1,
    LEVEL_OBJECTIVE = 2,
}
