/*
 * Turns a Revit element id into what the type explorer needs: the picked element, a plan view and
 * an item kind. Init first reads the id as a sheet. From the sheet it takes its lowest-scale plan
 * and the element named in a shared parameter. If that fails, Init falls back to the plain
 * element. A document must come through the constructor, or Init returns false.
 */
using Autodesk.Revit.DB;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily;

   public class OpenTypeExplorerHelper
   {
      public ViewPlan? PlanView { get; set; } = null;
      public Element? PickedElement { get; set; } = null;

      public RibbonItemsTorbeLorAssistant ItemsTorbeLor { get; set; } = RibbonItemsTorbeLorAssistant.Nothing;

      private Document? _doc = null;

      public OpenTypeExplorerHelper(Document doc)
      {
         _doc = doc;
      }

      /// <summary>
      /// Null or invalid ids fail before any lookup, and the sheet path is tried before the plain
      /// element.
      /// </summary>
      public bool Init(ElementId? elementId)
      {
         if (_doc == null)
            return false;
         if (elementId == null || elementId == ElementId.InvalidElementId)
            return false;

         if (InitWithSheet(elementId))
            return true;

         if (InitWithElementType(elementId))
            return true;

         return false;
      }

      /// <summary>
      /// Any element that resolves is accepted, including a sheet the sheet path rejected.
      /// </summary>
      private bool InitWithElementType(ElementId? elementId)
      {
         var element = _doc?.GetElement(elementId);
         if (element == null)
            return false;

         PickedElement = element;
         if (PickedElement == null )
            return false;

         return true;
      }

      private bool InitWithSheet(ElementId? elementIdIn)
      {
         if (_doc?.GetElement(elementIdIn) is not ViewSheet sheet)
            return false;

         // A sheet without a known item kind is rejected here, before PlanView or PickedElement
         // are set.
         ItemsTorbeLor = sheet.ItemTorbeLor();
         if(ItemsTorbeLor == RibbonItemsTorbeLorAssistant.Nothing)
            return false;

         // The last argument is the fallback text for GetStrValue, and the result goes unchanged
         // to the element lookup below.
         string strIdValue = SPManager.GetStrValue(sheet.Id, SPManager.SharedParameterNames.ElementId_ItemCode, _doc, "notSetOrNotFound");
         PlanView = sheet.GetViewPlanWithLowestScale();
         PickedElement = strIdValue.GetElementByTorbelorIdSpValue(_doc, ItemsTorbeLor);
         // A sheet callout counts as a match even when no element is found, so PickedElement may
         // be null while Init returns true. Otherwise the sheet's item kind and plan are cleared so
         // the plain-element fallback does not keep them.
         if(PickedElement == null && ItemsTorbeLor != RibbonItemsTorbeLorAssistant.SheetCallout )
         {
            ItemsTorbeLor = RibbonItemsTorbeLorAssistant.Nothing;
            PlanView = null;
            return false;
         }

         return true;
      }


   }
