using System;
namespace Briteria.UIEntities.Entities.Enum
{
    [Serializable]
    public enum ConstContent
    {
        Manuals=1,
        Drawings,
        Documents,
        Images,
        Videos,
        Files,
        Audios,
        Tools,
        /// <summary>
        /// SpareParts is 0, making it this enum's default value, while Tools is 8.
        /// </summary>
        SpareParts=0,
        FilesNotImgVidAud=9,//files esclusi i file di tipo image, video e sound

    }
}
