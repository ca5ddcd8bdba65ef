/*
 * Declares the state of the CustomStep activity, which also serves as a view touch listener:
 * integer-keyed maps, lists of attachments and image states, three static colours and three small
 * nested record types. Every field is initialised where it is declared, so collections start empty
 * and strings start as empty strings rather than null, and the parameterless constructor adds
 * nothing.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using rides.step.def;
using Path = System.IO.Path;

namespace Briteria.UserInterface.Pages
{
    public partial class CustomStep : UActivity, View.IOnTouchListener
     {
          private Dictionary<int, Tuple<string, TypeDef>> listId = new Dictionary<int, Tuple<string, TypeDef>>();
          private Dictionary<int, bool> listModifiedControls = new Dictionary<int, bool>();

          private Dictionary<int, bool> RequiredDic = new Dictionary<int, bool>();
          /// <summary>
          /// Tuple keys compare by value, so two keys with an equal string and an equal number
          /// reach the same entry.
          /// </summary>
          private Dictionary<Tuple<string, int>, string> _modifiedStepTitle = new Dictionary<Tuple<string, int>, string>();

          private List<ActivityDataAttachment> _listActivityDataAttachment = new List<ActivityDataAttachment>();
          private List<int> ListActivityDataId = new List<int>();

          private List<ImageState> _toShowImage = new List<ImageState>();
          private Dictionary<int, IList<int>> _newStepDictionary = new Dictionary<int, IList<int>>();

          private string _stepPosition = string.Empty;

          /// <summary>
          /// Static, so the string is parsed once and shared by every instance; it is in six-digit
          /// RGB form, which gives a fully opaque colour.
          /// </summary>
          private static Color _color = Color.ParseColor("#CF4500");
          private static Color _colorRequired = Color.DarkBlue;
          private static Color _colorCompiled = Color.Gray;

          private string _username = string.Empty;
          private string _remarkText = string.Empty;

          class ModifiedImageByCustomStep
          {
               public DateTime CreationDate { get; set; }
               public string FileName { get; set; }
               public string FileBasePath { get; set; }

               public string FilePath
               {
                    // Path.Combine throws if either part is null, so both properties must be set
                    // before this is read; if FileName is rooted, Combine returns FileName alone.
                    get { return Path.Combine(FileBasePath, FileName); }
               }
          }

          class ActivityDataAttachment
          {
               public string FileName { get; set; }
               public string Filepath { get; set; }
               public int ScheduledActivityId { get; set; }
               public int ContentId { get; set; }
               public string StepName { get; set; }
               public int StepIndex { get; set; }
               public string FieldName { get; set; }
               public string ThumbImagePath { get; set; }
               public View View { get; set; }
          }

          class ImageState
          {
               public ImageView ImageView { get; set; }
               public Bitmap Bitmap { get; set; }
               public bool IsChanged { get; set; }
               /// <summary>
               /// Computed from Bitmap on each read, so setting Bitmap to null makes this false at
               /// once.
               /// </summary>
               public bool HasPhoto => Bitmap != null;
               public bool ShownImage { get; set; }
          }
          public CustomStep()
          {
          }
     }
}
