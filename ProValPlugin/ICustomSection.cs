/*
 * Internal section contract: it is set up from an IProVal and an AppraisalSection, and exposes
 * answer panels, checks for missing questions and sections, copying values from another appraisal
 * by Guid, and a change event.
 */
using System;
using System.Collections.Generic;
using Landscape.Data;
using ProValLS.BusinessRules;
using ProValPlugin.Sections;

namespace ProValPlugin
{
    internal interface ICustomSection
    {
        void SetValuesFromOtherAppraisal(Guid appID);

        void InitialiseSection(IProVal proVal, AppraisalSection section);

        List<AnswerPanel> LIST_OF_APPRAISAL_ANSWERS { get; }

        bool ShowMissingQuestions();

        bool ShowMissingSections();

        bool IsDefaultView();

        AppraisalSection AppSection { get; }

        event ElementChanged ElementChanged;
    }
}
