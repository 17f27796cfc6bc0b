/*
 * Tracks the reading steps of a document for display. DataGroupInfoHelper finds steps by id and
 * either returns a detached new step or appends one. The view model starts with only the session
 * step, id 0. It rebuilds the list when the core reports the document type, and updates single
 * steps from reading-status and card-authentication events. Step objects already in the list are
 * reused across rebuilds, so statuses set before a rebuild persist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UaidReader.Abstraction;
using UaidReader.Common;
using UaidReader.ElementaryFiles;
using UaidReader.ui.Abstraction;
using UaidReader.ui.Implementation;

namespace UaidReader.ui.ViewModels
{
    internal static class DataGroupInfoHelper
    {
        /// <summary>
        /// Returns the first step with this id, or a new step that is not added to the collection;
        /// callers gather these to build a replacement list.
        /// </summary>
        public static IDataGroupInfo GetOrCreate(this ObservableCollection<IDataGroupInfo> steps, int id)
        {
            var step = steps.Where(x => x.Id == id).FirstOrDefault();

            return step ?? new DataGroupInfo(id);
        }

        /// <summary>
        /// Works like GetOrCreate but adds a missing step at the end of the collection, so later
        /// lookups find the same object.
        /// </summary>
        public static IDataGroupInfo GetOrAppend(this ObservableCollection<IDataGroupInfo> steps, int id)
        {
            var step = steps.Where(x => x.Id == id).FirstOrDefault();

            if (step == null)
            {
                step = new DataGroupInfo(id);
                steps.Add(step);
            }

            return step;
        }
    }

    public class ReaingStepsViewModel : BindableBase
    {
        private readonly IAppDesktop AppDesktop;

        public ObservableCollection<IDataGroupInfo> Steps { get; private set; }

        /// <summary>
        /// These lists decide which optional groups a document type gets. A type in none of them
        /// shows only step 0, DG1, DG2, DG5, DG7 and DG13.
        /// </summary>
        private static readonly List<DocumentType> includeDG11_12 = new List<DocumentType>() { DocumentType.ID, DocumentType.TT, DocumentType.TP, DocumentType.AC };
        private static readonly List<DocumentType> includeDG32 = new List<DocumentType>() { DocumentType.ID, DocumentType.TT, DocumentType.TP };
        private static readonly List<DocumentType> includeDG33_34 = new List<DocumentType>() { DocumentType.ID };
        
        public ReaingStepsViewModel(IAppDesktop AppDesktop, IAppCore core)
        {
            this.AppDesktop = AppDesktop;
            Steps = new ObservableCollection<IDataGroupInfo>()
            {
                new DataGroupInfo(0, "Встановлення захищеної сесії") { Status = DataGroupStatus.Wait }
            };
            // Each handler makes its collection changes through AppDesktop.Invoke, whatever thread
            // raises the core event.
            core.DocumentInstallation += (s, e) => DoDocumentInstallation(s, e);
            core.ReadingStatus += (s, e) => ReadingStatus(s, e);
            core.CardAuthenticationComplite += (s, e) => CardAuthenticationComplite(s, e);
        }

        /// <summary>
        /// For an ID document every list matches, which gives eleven steps in this order: 0, DG1,
        /// DG2, DG5, DG7, DG11, DG12, DG13, DG32, DG33 and DG34.
        /// </summary>
        private void DoDocumentInstallation(object sender, MrtdDocumentEventArgs e)
        {
            // Existing step objects are reused, so a group already marked OK or Error before the
            // type arrived keeps that status.
            var info = new List<IDataGroupInfo>()
            {
                this.Steps.GetOrCreate(0),
                this.Steps.GetOrCreate(SFI.DataGroup1),
                this.Steps.GetOrCreate(SFI.DataGroup2),
                this.Steps.GetOrCreate(SFI.DataGroup5),
                this.Steps.GetOrCreate(SFI.DataGroup7)
            };

            // E.g. AC adds DG11 and DG12 but not DG32. TT and TP add DG11, DG12 and DG32.
            if (includeDG11_12.Contains(e.Type))
            {
                info.Add(this.Steps.GetOrCreate(SFI.DataGroup11));
                info.Add(this.Steps.GetOrCreate(SFI.DataGroup12));
            }

            info.Add(this.Steps.GetOrCreate(SFI.DataGroup13));

            if (includeDG32.Contains(e.Type))
            {
                info.Add(this.Steps.GetOrCreate(SFI.DataGroup32));
            }

            if (includeDG33_34.Contains(e.Type))
            {
                info.Add(this.Steps.GetOrCreate(SFI.DataGroup33));
                info.Add(this.Steps.GetOrCreate(SFI.DataGroup34));
            }
            
            // The new list is swapped in with one Invoke. Step 0 stays first, with the status the
            // authentication gave it.
            this.AppDesktop.Invoke(
                new Action(
                    delegate ()
                    {
                        // Steps that are in the collection but not in info are dropped by the
                        // rebuild, such as a DG3 step appended earlier by ReadingStatus.
                        this.Steps.Clear();

                        foreach (var step in info)
                        {
                            this.Steps.Add(step);
                        }
                    }
                )            
            );
        }

        private void ReadingStatus(object sender, MrtdReaderStatusEventArgs e)
        {
            this.AppDesktop.Invoke(
                new Action(
                   delegate ()
                   {
                       // EF_COM, EF_SOD, EF_CVCA and DG14 get no step, so reports for them never
                       // append entries.
                       if (e.DataGropNumber == SFI.EF_COM)
                       {
                           return; //не треба говорити, що ця дата група знайдена
                       }

                       if (e.DataGropNumber == SFI.EF_SOD)
                       {
                           return; //не треба говорити, що ця дата група знайдена
                       }

                       if (e.DataGropNumber == SFI.EF_CVCA)
                       {
                           return; //не треба говорити, що ця дата група знайдена
                       }

                       if (e.DataGropNumber == SFI.DataGroup14)
                       {
                           return; //не треба говорити, що ця дата група знайдена
                       }

                       // Any other id without a step is appended at the end, named from the
                       // DataGroupInfo table or by its number.
                       var info = this.Steps.GetOrAppend(e.DataGropNumber);

                       // Description is set only in the two error cases, so a later OK leaves an
                       // earlier error text in place. Status values not listed here change
                       // nothing.
                       switch (e.Status)
                       {
                           case EF_ReaderStatus.Reading:
                               // Reading sets Wait, and a later Read moves the step to OK.
                               info.Status = DataGroupStatus.Wait;
                               break;

                           case EF_ReaderStatus.Read:
                               info.Status = DataGroupStatus.OK;
                               break;

                           case EF_ReaderStatus.ReadError:
                               info.Status = DataGroupStatus.Error;
                               info.Description = e.Description;
                               break;

                           // A group whose hash or signature checks out is OK.
                           case EF_ReaderStatus.Verified:
                               info.Status = DataGroupStatus.OK;
                               break;

                           // Verification leaves the step's status and description unchanged.
                           case EF_ReaderStatus.Verification:
                               break;

                           case EF_ReaderStatus.VerifiedError:
                               info.Status = DataGroupStatus.Error;
                               info.Description = e.Description;
                               break;
                       }
                   }
               )
            );
        }

        /// <summary>
        /// Runs on each authentication-complete event; a repeated event just sets OK again.
        /// </summary>
        private void CardAuthenticationComplite(object sender, EventArgs e)
        {
            this.AppDesktop.Invoke(
                new Action(
                    delegate ()
                    {
                        // GetOrAppend finds the session step; a rebuild of the list keeps it.
                        this.Steps.GetOrAppend(0).Status = DataGroupStatus.OK;
                    }
                )
            );
        }
    }
}
