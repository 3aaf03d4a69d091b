namespace MyCoolMod
{
    // Конфигурация одного типа сигнала
    /// <summary>
    /// One config per signal type, rebuilt from the mod config on every world load.
    /// </summary>
    public class HornSignalConfig
    {
        public string Name;              // Название сигнала
        public float Radius;             // Радиус на который сигнал охватывает
        public float Cooldown;           // Кулдаун в секундах
        public float DurabilityCost;     // Потеря прочности
        public float StaminaCost;        // Расход выносливости

        public string SoundFile;         // Файл звука (например "horn.wav")
        /// <summary>
        /// A null ReplySoundFile makes replies use SoundFile instead.
        /// </summary>
        public string ReplySoundFile;    // Файл ответного звука (например "horn_reply.wav")

        public bool ApplyBuff;           // Накладывать ли баф

        /// <summary>
        /// AffectsEnemies and EnemyScareRadius are read by HornSoundEngine; AffectsAllies is set
        /// per signal but not read.
        /// </summary>
        public bool AffectsEnemies;      // Распространяется ли на врагов
        public bool AffectsAllies;       // Распространяется ли на союзников
        public float EnemyScareRadius;   // Радиус воздействия на врагов

        public string Emote;             // Эмоция персонажа при запуске
        public string ActivateMessage;   // Сообщение игроку при запуске
        /// <summary>
        /// HeardMessage is a format string: {0} is the distance, {1} the key.
        /// </summary>
        public string HeardMessage;      // Сообщение игроку при получении сигнала
        /// <summary>
        /// A null ReplyMessage makes replies show HeardMessage.
        /// </summary>
        public string ReplyMessage;      // Сообщение при ответном сигнале
    }
}
