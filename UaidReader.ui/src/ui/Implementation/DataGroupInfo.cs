/*
 * Holds one reading step for progress display: an id, a display name, and a status and description
 * that notify bindings through SetProperty. Names maps known file ids, plus two ids outside SFI,
 * to Ukrainian step captions. The id-only constructor looks up a caption and falls back to the id
 * itself.
 */
using System.Collections.Generic;
using UaidReader.Common;
using UaidReader.ElementaryFiles;
using UaidReader.ui.Abstraction;

namespace UaidReader.ui.Implementation
{
    public class DataGroupInfo : BindableBase, IDataGroupInfo
    {
        /// <summary>
        /// A duplicate key would make this static initializer throw on first use of the type, so
        /// each id must appear only once.
        /// </summary>
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>()
        {
            { SFI.EF_COM, "Зчитування EF_COM" },
            { SFI.EF_SOD, "Зчитування EF_SOD" },
            { SFI.DataGroup1, "Зчитування МЗЗ" },
            { SFI.DataGroup2, "Зчитування біометричної фотографії" },
            { SFI.DataGroup3, "Зчитування відбитків пальців" },
            { SFI.DataGroup5, "Зчитування фотографії" },
            { SFI.DataGroup7, "Зчитування підпису" },
            { SFI.DataGroup11, "Зчитування персональних даних" },
            { SFI.DataGroup12, "Зчитування інформації про видавця" },
            { SFI.DataGroup13, "Зчитування ЕЦП" },
            { SFI.DataGroup32, "Зчитування даних про місце реєстрації" },
            { SFI.DataGroup33, "Зчитування даних про сімейний стан" },
            { SFI.DataGroup34, "Зчитування даних про ІПН" },
            { 2001, "Aутентифікація чіпа" },
            { 2002, "Термінальна аутентифікація" }
        };

        private DataGroupStatus status;
        private string description;

        public int Id { get; protected set; }

        public string Name { get; protected set; }

        public DataGroupStatus Status
        {
            get { return this.status; }
            set { this.SetProperty(ref this.status, value, nameof(Status)); }
        }

        public string Description
        {
            get { return this.description; }
            set { this.SetProperty(ref this.description, value, nameof(Description)); }
        }

        public DataGroupInfo(int id, string Name)
        {
            this.Id = id;
            this.Name = Name;
            // Status is set through its setter here; an object initializer, as used for the
            // session step, overrides it afterwards.
            this.Status = DataGroupStatus.None;
        }

        public DataGroupInfo(int id)
        {
            this.Id = id;

            string name;
            // An unknown id leaves name null, so id 42 gets the name "42".
            Names.TryGetValue(id, out name);
            this.Name = string.IsNullOrEmpty(name) ? id.ToString() : name;

            this.Status = DataGroupStatus.None;
        }
    }
}
