using PackageAssistant.Data.Enums;

namespace App
{
    public class LocalizedGenderInfo
    {
        public string LocalizedGender { get; }

        public Gender Gender { get; }

        public LocalizedGenderInfo(string localizedGender, Gender gender)
        {
            LocalizedGender = localizedGender;
            Gender = gender;
        }
    }
}
