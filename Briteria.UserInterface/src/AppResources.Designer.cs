namespace Briteria.UserInterface {
    /// <summary>
    ///   Classe di risorse fortemente tipizzata per la ricerca di stringhe localizzate e così via.
    /// </summary>
    // Questa classe è stata generata automaticamente dalla classe StronglyTypedResourceBuilder
    // tramite uno strumento quale ResGen o Visual Studio.
    // Per aggiungere o rimuovere un membro, modificare il file con estensione ResX ed eseguire nuovamente ResGen
    // con l'opzione /str oppure ricompilare il progetto VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        /// <summary>
        ///   Restituisce l'istanza di ResourceManager nella cache utilizzata da questa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Briteria.UserInterface.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Esegue l'override della proprietà CurrentUICulture dal thread corrente per tutte le
        ///   ricerche di risorse eseguite utilizzando questa classe di risorse fortemente tipizzata.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ActivitiesDetail_activity_description {
            get {
                return ResourceManager.GetString("ActivitiesDetail_activity_description", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_activity_details {
            get {
                return ResourceManager.GetString("ActivitiesDetail_activity_details", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_activity_steps {
            get {
                return ResourceManager.GetString("ActivitiesDetail_activity_steps", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_activity_to_be_performed {
            get {
                return ResourceManager.GetString("ActivitiesDetail_activity_to_be_performed", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_attention {
            get {
                return ResourceManager.GetString("ActivitiesDetail_attention", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_category {
            get {
                return ResourceManager.GetString("ActivitiesDetail_category", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_category_ride {
            get {
                return ResourceManager.GetString("ActivitiesDetail_category_ride", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_not_required {
            get {
                return ResourceManager.GetString("ActivitiesDetail_not_required", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_notes {
            get {
                return ResourceManager.GetString("ActivitiesDetail_notes", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_parts_gallery {
            get {
                return ResourceManager.GetString("ActivitiesDetail_parts_gallery", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_priority {
            get {
                return ResourceManager.GetString("ActivitiesDetail_priority", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_required {
            get {
                return ResourceManager.GetString("ActivitiesDetail_required", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_ride {
            get {
                return ResourceManager.GetString("ActivitiesDetail_ride", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_scheduled {
            get {
                return ResourceManager.GetString("ActivitiesDetail_scheduled", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_spare_parts {
            get {
                return ResourceManager.GetString("ActivitiesDetail_spare_parts", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_special_tools {
            get {
                return ResourceManager.GetString("ActivitiesDetail_special_tools", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_step {
            get {
                return ResourceManager.GetString("ActivitiesDetail_step", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_title {
            get {
                return ResourceManager.GetString("ActivitiesDetail_title", resourceCulture);
            }
        }
        
        internal static string ActivitiesDetail_type {
            get {
                return ResourceManager.GetString("ActivitiesDetail_type", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_action_keep_current {
            get {
                return ResourceManager.GetString("ActivitiesExecute_action_keep_current", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_action_keep_mine {
            get {
                return ResourceManager.GetString("ActivitiesExecute_action_keep_mine", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_action_use_server {
            get {
                return ResourceManager.GetString("ActivitiesExecute_action_use_server", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_action_use_theirs {
            get {
                return ResourceManager.GetString("ActivitiesExecute_action_use_theirs", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_activity_details {
            get {
                return ResourceManager.GetString("ActivitiesExecute_activity_details", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_add_new_step_message {
            get {
                return ResourceManager.GetString("ActivitiesExecute_add_new_step_message", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_add_new_step_title {
            get {
                return ResourceManager.GetString("ActivitiesExecute_add_new_step_title", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_add_notes {
            get {
                return ResourceManager.GetString("ActivitiesExecute_add_notes", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_hour_travel_expenses {
            get {
                return ResourceManager.GetString("ActivitiesExecute_hour_travel_expenses", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_notes_wmk {
            get {
                return ResourceManager.GetString("ActivitiesExecute_notes_wmk", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_previous_note {
            get {
                return ResourceManager.GetString("ActivitiesExecute_previous_note", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_signature {
            get {
                return ResourceManager.GetString("ActivitiesExecute_signature", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_step_current_value {
            get {
                return ResourceManager.GetString("ActivitiesExecute_step_current_value", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_step_server_value {
            get {
                return ResourceManager.GetString("ActivitiesExecute_step_server_value", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_step_their_value {
            get {
                return ResourceManager.GetString("ActivitiesExecute_step_their_value", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_step_your_value {
            get {
                return ResourceManager.GetString("ActivitiesExecute_step_your_value", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_steps {
            get {
                return ResourceManager.GetString("ActivitiesExecute_steps", resourceCulture);
            }
        }
        
        internal static string ActivitiesExecute_to_be_performed {
            get {
                return ResourceManager.GetString("ActivitiesExecute_to_be_performed", resourceCulture);
            }
        }
        
        internal static string ActivitiesPending_filter_pause {
            get {
                return ResourceManager.GetString("ActivitiesPending_filter_pause", resourceCulture);
            }
        }
        
        internal static string ActivitiesPending_filter_running {
            get {
                return ResourceManager.GetString("ActivitiesPending_filter_running", resourceCulture);
            }
        }
        
        internal static string ActivitiesPending_filter_todo {
            get {
                return ResourceManager.GetString("ActivitiesPending_filter_todo", resourceCulture);
            }
        }
        
        internal static string ActivityCustomStep_item {
            get {
                return ResourceManager.GetString("ActivityCustomStep_item", resourceCulture);
            }
        }
        
        internal static string ActivityCustomStep_items {
            get {
                return ResourceManager.GetString("ActivityCustomStep_items", resourceCulture);
            }
        }
        
        internal static string ActivityFilter_end_date_text {
            get {
                return ResourceManager.GetString("ActivityFilter_end_date_text", resourceCulture);
            }
        }
        
        internal static string ActivityFilter_only_day_format {
            get {
                return ResourceManager.GetString("ActivityFilter_only_day_format", resourceCulture);
            }
        }
        
        internal static string ActivityFilter_short_date_format {
            get {
                return ResourceManager.GetString("ActivityFilter_short_date_format", resourceCulture);
            }
        }
        
        internal static string ActivityNew_title_wmk {
            get {
                return ResourceManager.GetString("ActivityNew_title_wmk", resourceCulture);
            }
        }
        
        internal static string ActivityNew_type {
            get {
                return ResourceManager.GetString("ActivityNew_type", resourceCulture);
            }
        }
        
        internal static string ActivityTypeEnum_alarm {
            get {
                return ResourceManager.GetString("ActivityTypeEnum_alarm", resourceCulture);
            }
        }
        
        internal static string ActivityTypeEnum_empty {
            get {
                return ResourceManager.GetString("ActivityTypeEnum_empty", resourceCulture);
            }
        }
        
        internal static string ActivityTypeEnum_inspection {
            get {
                return ResourceManager.GetString("ActivityTypeEnum_inspection", resourceCulture);
            }
        }
        
        internal static string ActivityTypeEnum_maintenance {
            get {
                return ResourceManager.GetString("ActivityTypeEnum_maintenance", resourceCulture);
            }
        }
        
        internal static string ActivityTypeEnum_straordinary {
            get {
                return ResourceManager.GetString("ActivityTypeEnum_straordinary", resourceCulture);
            }
        }
        
        internal static string AttachmentGeneric_audios {
            get {
                return ResourceManager.GetString("AttachmentGeneric_audios", resourceCulture);
            }
        }
        
        internal static string AttachmentGeneric_documents {
            get {
                return ResourceManager.GetString("AttachmentGeneric_documents", resourceCulture);
            }
        }
        
        internal static string AttachmentGeneric_drawings {
            get {
                return ResourceManager.GetString("AttachmentGeneric_drawings", resourceCulture);
            }
        }
        
        internal static string AttachmentGeneric_files {
            get {
                return ResourceManager.GetString("AttachmentGeneric_files", resourceCulture);
            }
        }
        
        internal static string AttachmentGeneric_generic_title {
            get {
                return ResourceManager.GetString("AttachmentGeneric_generic_title", resourceCulture);
            }
        }
        
        internal static string AttachmentGeneric_images {
            get {
                return ResourceManager.GetString("AttachmentGeneric_images", resourceCulture);
            }
        }
        
        internal static string AttachmentGeneric_manuals {
            get {
                return ResourceManager.GetString("AttachmentGeneric_manuals", resourceCulture);
            }
        }
        
        internal static string AttachmentGeneric_tools {
            get {
                return ResourceManager.GetString("AttachmentGeneric_tools", resourceCulture);
            }
        }
        
        internal static string AttachmentGeneric_videos {
            get {
                return ResourceManager.GetString("AttachmentGeneric_videos", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_add_audio {
            get {
                return ResourceManager.GetString("AttachmentOperation_add_audio", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_add_audio_gallery {
            get {
                return ResourceManager.GetString("AttachmentOperation_add_audio_gallery", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_add_file {
            get {
                return ResourceManager.GetString("AttachmentOperation_add_file", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_add_generic {
            get {
                return ResourceManager.GetString("AttachmentOperation_add_generic", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_add_image_galery {
            get {
                return ResourceManager.GetString("AttachmentOperation_add_image_galery", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_add_photo {
            get {
                return ResourceManager.GetString("AttachmentOperation_add_photo", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_add_video {
            get {
                return ResourceManager.GetString("AttachmentOperation_add_video", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_add_video_gallery {
            get {
                return ResourceManager.GetString("AttachmentOperation_add_video_gallery", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_file_not_found {
            get {
                return ResourceManager.GetString("AttachmentOperation_file_not_found", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_select_audio {
            get {
                return ResourceManager.GetString("AttachmentOperation_select_audio", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_select_file {
            get {
                return ResourceManager.GetString("AttachmentOperation_select_file", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_select_picture {
            get {
                return ResourceManager.GetString("AttachmentOperation_select_picture", resourceCulture);
            }
        }
        
        internal static string AttachmentOperation_select_video {
            get {
                return ResourceManager.GetString("AttachmentOperation_select_video", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_add {
            get {
                return ResourceManager.GetString("ButtonGeneric_add", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_audios {
            get {
                return ResourceManager.GetString("ButtonGeneric_audios", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_back {
            get {
                return ResourceManager.GetString("ButtonGeneric_back", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_cancel {
            get {
                return ResourceManager.GetString("ButtonGeneric_cancel", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_clear {
            get {
                return ResourceManager.GetString("ButtonGeneric_clear", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_confirm {
            get {
                return ResourceManager.GetString("ButtonGeneric_confirm", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_create {
            get {
                return ResourceManager.GetString("ButtonGeneric_create", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_create_and_exec {
            get {
                return ResourceManager.GetString("ButtonGeneric_create_and_exec", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_documents {
            get {
                return ResourceManager.GetString("ButtonGeneric_documents", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_drawings {
            get {
                return ResourceManager.GetString("ButtonGeneric_drawings", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_execute {
            get {
                return ResourceManager.GetString("ButtonGeneric_execute", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_files {
            get {
                return ResourceManager.GetString("ButtonGeneric_files", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_finish {
            get {
                return ResourceManager.GetString("ButtonGeneric_finish", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_images {
            get {
                return ResourceManager.GetString("ButtonGeneric_images", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_manuals {
            get {
                return ResourceManager.GetString("ButtonGeneric_manuals", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_no {
            get {
                return ResourceManager.GetString("ButtonGeneric_no", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_ok {
            get {
                return ResourceManager.GetString("ButtonGeneric_ok", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_pause {
            get {
                return ResourceManager.GetString("ButtonGeneric_pause", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_play_audio {
            get {
                return ResourceManager.GetString("ButtonGeneric_play_audio", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_quit {
            get {
                return ResourceManager.GetString("ButtonGeneric_quit", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_reset_default {
            get {
                return ResourceManager.GetString("ButtonGeneric_reset_default", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_save {
            get {
                return ResourceManager.GetString("ButtonGeneric_save", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_select {
            get {
                return ResourceManager.GetString("ButtonGeneric_select", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_send {
            get {
                return ResourceManager.GetString("ButtonGeneric_send", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_spare_parts {
            get {
                return ResourceManager.GetString("ButtonGeneric_spare_parts", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_tools {
            get {
                return ResourceManager.GetString("ButtonGeneric_tools", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_videos {
            get {
                return ResourceManager.GetString("ButtonGeneric_videos", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_yes {
            get {
                return ResourceManager.GetString("ButtonGeneric_yes", resourceCulture);
            }
        }
        
        internal static string CommonActivities_category_selected_multi {
            get {
                return ResourceManager.GetString("CommonActivities_category_selected_multi", resourceCulture);
            }
        }
        
        internal static string CommonActivities_category_selected_single {
            get {
                return ResourceManager.GetString("CommonActivities_category_selected_single", resourceCulture);
            }
        }
        
        internal static string CommonActivities_filter_by_word_body {
            get {
                return ResourceManager.GetString("CommonActivities_filter_by_word_body", resourceCulture);
            }
        }
        
        internal static string CommonActivities_filter_by_word_title {
            get {
                return ResourceManager.GetString("CommonActivities_filter_by_word_title", resourceCulture);
            }
        }
        
        internal static string CommonActivities_filter_title {
            get {
                return ResourceManager.GetString("CommonActivities_filter_title", resourceCulture);
            }
        }
        
        internal static string CommonActivities_next_page {
            get {
                return ResourceManager.GetString("CommonActivities_next_page", resourceCulture);
            }
        }
        
        internal static string CommonActivities_path {
            get {
                return ResourceManager.GetString("CommonActivities_path", resourceCulture);
            }
        }
        
        internal static string CommonActivities_previous_page {
            get {
                return ResourceManager.GetString("CommonActivities_previous_page", resourceCulture);
            }
        }
        
        internal static string CommonActivities_priority_high {
            get {
                return ResourceManager.GetString("CommonActivities_priority_high", resourceCulture);
            }
        }
        
        internal static string CommonActivities_priority_low {
            get {
                return ResourceManager.GetString("CommonActivities_priority_low", resourceCulture);
            }
        }
        
        internal static string CommonActivities_priority_medium {
            get {
                return ResourceManager.GetString("CommonActivities_priority_medium", resourceCulture);
            }
        }
        
        internal static string CommonActivities_priority_title {
            get {
                return ResourceManager.GetString("CommonActivities_priority_title", resourceCulture);
            }
        }
        
        internal static string CommonActivities_select_category_body {
            get {
                return ResourceManager.GetString("CommonActivities_select_category_body", resourceCulture);
            }
        }
        
        internal static string CommonActivities_select_category_title {
            get {
                return ResourceManager.GetString("CommonActivities_select_category_title", resourceCulture);
            }
        }
        
        internal static string CommonRange_max_parametrized {
            get {
                return ResourceManager.GetString("CommonRange_max_parametrized", resourceCulture);
            }
        }
        
        internal static string CommonRange_min_parametrized {
            get {
                return ResourceManager.GetString("CommonRange_min_parametrized", resourceCulture);
            }
        }
        
        internal static string ContentTypeEnum_audio {
            get {
                return ResourceManager.GetString("ContentTypeEnum_audio", resourceCulture);
            }
        }
        
        internal static string ContentTypeEnum_documents {
            get {
                return ResourceManager.GetString("ContentTypeEnum_documents", resourceCulture);
            }
        }
        
        internal static string ContentTypeEnum_drawings {
            get {
                return ResourceManager.GetString("ContentTypeEnum_drawings", resourceCulture);
            }
        }
        
        internal static string ContentTypeEnum_files {
            get {
                return ResourceManager.GetString("ContentTypeEnum_files", resourceCulture);
            }
        }
        
        internal static string ContentTypeEnum_images {
            get {
                return ResourceManager.GetString("ContentTypeEnum_images", resourceCulture);
            }
        }
        
        internal static string ContentTypeEnum_manuals {
            get {
                return ResourceManager.GetString("ContentTypeEnum_manuals", resourceCulture);
            }
        }
        
        internal static string ContentTypeEnum_others {
            get {
                return ResourceManager.GetString("ContentTypeEnum_others", resourceCulture);
            }
        }
        
        internal static string ContentTypeEnum_video {
            get {
                return ResourceManager.GetString("ContentTypeEnum_video", resourceCulture);
            }
        }
        
        internal static string CustomOperation_camera_add {
            get {
                return ResourceManager.GetString("CustomOperation_camera_add", resourceCulture);
            }
        }
        
        internal static string CustomOperation_dbref_add {
            get {
                return ResourceManager.GetString("CustomOperation_dbref_add", resourceCulture);
            }
        }
        
        internal static string CustomOperation_dbref_remove {
            get {
                return ResourceManager.GetString("CustomOperation_dbref_remove", resourceCulture);
            }
        }
        
        internal static string CustomOperation_dbreference_title {
            get {
                return ResourceManager.GetString("CustomOperation_dbreference_title", resourceCulture);
            }
        }
        
        internal static string CustomOperation_document_title {
            get {
                return ResourceManager.GetString("CustomOperation_document_title", resourceCulture);
            }
        }
        
        internal static string CustomOperation_empty_operation {
            get {
                return ResourceManager.GetString("CustomOperation_empty_operation", resourceCulture);
            }
        }
        
        internal static string CustomOperation_empty_value_message {
            get {
                return ResourceManager.GetString("CustomOperation_empty_value_message", resourceCulture);
            }
        }
        
        internal static string CustomOperation_file_add {
            get {
                return ResourceManager.GetString("CustomOperation_file_add", resourceCulture);
            }
        }
        
        internal static string CustomOperation_file_open {
            get {
                return ResourceManager.GetString("CustomOperation_file_open", resourceCulture);
            }
        }
        
        internal static string CustomOperation_file_remove {
            get {
                return ResourceManager.GetString("CustomOperation_file_remove", resourceCulture);
            }
        }
        
        internal static string CustomOperation_gallery_add {
            get {
                return ResourceManager.GetString("CustomOperation_gallery_add", resourceCulture);
            }
        }
        
        internal static string CustomOperation_hyperlink_add {
            get {
                return ResourceManager.GetString("CustomOperation_hyperlink_add", resourceCulture);
            }
        }
        
        internal static string CustomOperation_hyperlink_edit {
            get {
                return ResourceManager.GetString("CustomOperation_hyperlink_edit", resourceCulture);
            }
        }
        
        internal static string CustomOperation_hyperlink_goto {
            get {
                return ResourceManager.GetString("CustomOperation_hyperlink_goto", resourceCulture);
            }
        }
        
        internal static string CustomOperation_hyperlink_title {
            get {
                return ResourceManager.GetString("CustomOperation_hyperlink_title", resourceCulture);
            }
        }
        
        internal static string CustomOperation_image_remove {
            get {
                return ResourceManager.GetString("CustomOperation_image_remove", resourceCulture);
            }
        }
        
        internal static string CustomOperation_image_rotate {
            get {
                return ResourceManager.GetString("CustomOperation_image_rotate", resourceCulture);
            }
        }
        
        internal static string CustomOperation_image_title {
            get {
                return ResourceManager.GetString("CustomOperation_image_title", resourceCulture);
            }
        }
        
        internal static string CustomOperation_image_zoom {
            get {
                return ResourceManager.GetString("CustomOperation_image_zoom", resourceCulture);
            }
        }
        
        internal static string CustomStep_ActionButton_fail {
            get {
                return ResourceManager.GetString("CustomStep_ActionButton_fail", resourceCulture);
            }
        }
        
        internal static string CustomStep_ActionButton_success {
            get {
                return ResourceManager.GetString("CustomStep_ActionButton_success", resourceCulture);
            }
        }
        
        internal static string CustomStep_add_new_step_reference_message {
            get {
                return ResourceManager.GetString("CustomStep_add_new_step_reference_message", resourceCulture);
            }
        }
        
        internal static string CustomStep_add_no_step_reference_message {
            get {
                return ResourceManager.GetString("CustomStep_add_no_step_reference_message", resourceCulture);
            }
        }
        
        internal static string CustomStep_critical_fail {
            get {
                return ResourceManager.GetString("CustomStep_critical_fail", resourceCulture);
            }
        }
        
        internal static string CustomStep_final_step_state {
            get {
                return ResourceManager.GetString("CustomStep_final_step_state", resourceCulture);
            }
        }
        
        internal static string CustomStep_not_critical_fail {
            get {
                return ResourceManager.GetString("CustomStep_not_critical_fail", resourceCulture);
            }
        }
        
        internal static string CustomStep_pass {
            get {
                return ResourceManager.GetString("CustomStep_pass", resourceCulture);
            }
        }
        
        internal static string CustomStep_remark_text {
            get {
                return ResourceManager.GetString("CustomStep_remark_text", resourceCulture);
            }
        }
        
        internal static string CustomStep_run_action {
            get {
                return ResourceManager.GetString("CustomStep_run_action", resourceCulture);
            }
        }
        
        internal static string CustomStep_task_name {
            get {
                return ResourceManager.GetString("CustomStep_task_name", resourceCulture);
            }
        }
        
        internal static string Dialog_NodeAttachment_delete_all {
            get {
                return ResourceManager.GetString("Dialog_NodeAttachment_delete_all", resourceCulture);
            }
        }
        
        internal static string Dialog_NodeAttachment_delete_parent {
            get {
                return ResourceManager.GetString("Dialog_NodeAttachment_delete_parent", resourceCulture);
            }
        }
        
        internal static string Dialog_NodeAttachment_download_all {
            get {
                return ResourceManager.GetString("Dialog_NodeAttachment_download_all", resourceCulture);
            }
        }
        
        internal static string Dialog_NodeAttachment_download_parent {
            get {
                return ResourceManager.GetString("Dialog_NodeAttachment_download_parent", resourceCulture);
            }
        }
        
        internal static string Dialog_NodeAttachment_message {
            get {
                return ResourceManager.GetString("Dialog_NodeAttachment_message", resourceCulture);
            }
        }
        
        internal static string Dialog_NodeAttachment_title {
            get {
                return ResourceManager.GetString("Dialog_NodeAttachment_title", resourceCulture);
            }
        }
        
        internal static string Dialog_NodeAttachment_title_param {
            get {
                return ResourceManager.GetString("Dialog_NodeAttachment_title_param", resourceCulture);
            }
        }
        
        internal static string Fingerprint_assigned {
            get {
                return ResourceManager.GetString("Fingerprint_assigned", resourceCulture);
            }
        }
        
        internal static string Fingerprint_assigned_message {
            get {
                return ResourceManager.GetString("Fingerprint_assigned_message", resourceCulture);
            }
        }
        
        internal static string Fingerprint_bottom_text {
            get {
                return ResourceManager.GetString("Fingerprint_bottom_text", resourceCulture);
            }
        }
        
        internal static string Fingerprint_Link {
            get {
                return ResourceManager.GetString("Fingerprint_Link", resourceCulture);
            }
        }
        
        internal static string Fingerprint_no_fingerprint {
            get {
                return ResourceManager.GetString("Fingerprint_no_fingerprint", resourceCulture);
            }
        }
        
        internal static string Fingerprint_request_message {
            get {
                return ResourceManager.GetString("Fingerprint_request_message", resourceCulture);
            }
        }
        
        internal static string Fingerprint_request_title {
            get {
                return ResourceManager.GetString("Fingerprint_request_title", resourceCulture);
            }
        }
        
        internal static string Fingerprint_top_text {
            get {
                return ResourceManager.GetString("Fingerprint_top_text", resourceCulture);
            }
        }
        
        internal static string Fingerprint_UnLink {
            get {
                return ResourceManager.GetString("Fingerprint_UnLink", resourceCulture);
            }
        }
        
        internal static string Fingerprint_user_not_present {
            get {
                return ResourceManager.GetString("Fingerprint_user_not_present", resourceCulture);
            }
        }
        
        internal static string Fingerprint_user_not_present_heading {
            get {
                return ResourceManager.GetString("Fingerprint_user_not_present_heading", resourceCulture);
            }
        }
        
        internal static string FirmaDigitale_authorization_signature {
            get {
                return ResourceManager.GetString("FirmaDigitale_authorization_signature", resourceCulture);
            }
        }
        
        internal static string FirmaDigitale_insert_user_name_wmk {
            get {
                return ResourceManager.GetString("FirmaDigitale_insert_user_name_wmk", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_approx_completed {
            get {
                return ResourceManager.GetString("FirstInitialization_approx_completed", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_current_phase {
            get {
                return ResourceManager.GetString("FirstInitialization_current_phase", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_hide_details {
            get {
                return ResourceManager.GetString("FirstInitialization_hide_details", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_message {
            get {
                return ResourceManager.GetString("FirstInitialization_message", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_completed {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_completed", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_linked_to {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_linked_to", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_none {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_none", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_qr_code_filter {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_qr_code_filter", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_attachments {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_attachments", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_categories {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_categories", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_cleanup_attachments {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_cleanup_attachments", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_completed_activities {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_completed_activities", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_finalizing {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_finalizing", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_pendig_activities {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_pendig_activities", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_remove_phisical_files {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_remove_phisical_files", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_rides {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_rides", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_spare_parts {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_spare_parts", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_tools {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_tools", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_urgency_code {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_urgency_code", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_users {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_users", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_phase_update_warehouses {
            get {
                return ResourceManager.GetString("FirstInitialization_phase_update_warehouses", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_show_details {
            get {
                return ResourceManager.GetString("FirstInitialization_show_details", resourceCulture);
            }
        }
        
        internal static string FirstInitialization_title {
            get {
                return ResourceManager.GetString("FirstInitialization_title", resourceCulture);
            }
        }
        
        internal static string GpsLocationManager_no_address_available_message {
            get {
                return ResourceManager.GetString("GpsLocationManager_no_address_available_message", resourceCulture);
            }
        }
        
        internal static string GpsLocationManager_no_location_available_message {
            get {
                return ResourceManager.GetString("GpsLocationManager_no_location_available_message", resourceCulture);
            }
        }
        
        internal static string InputUsages_code {
            get {
                return ResourceManager.GetString("InputUsages_code", resourceCulture);
            }
        }
        
        internal static string InputUsages_description {
            get {
                return ResourceManager.GetString("InputUsages_description", resourceCulture);
            }
        }
        
        internal static string InputUsages_group {
            get {
                return ResourceManager.GetString("InputUsages_group", resourceCulture);
            }
        }
        
        internal static string InputUsages_inventory {
            get {
                return ResourceManager.GetString("InputUsages_inventory", resourceCulture);
            }
        }
        
        internal static string InputUsages_marker {
            get {
                return ResourceManager.GetString("InputUsages_marker", resourceCulture);
            }
        }
        
        internal static string InputUsages_marker_short {
            get {
                return ResourceManager.GetString("InputUsages_marker_short", resourceCulture);
            }
        }
        
        internal static string InputUsages_used {
            get {
                return ResourceManager.GetString("InputUsages_used", resourceCulture);
            }
        }
        
        internal static string InputUsages_warehouse {
            get {
                return ResourceManager.GetString("InputUsages_warehouse", resourceCulture);
            }
        }
        
        internal static string Link_Fingerprint {
            get {
                return ResourceManager.GetString("Link_Fingerprint", resourceCulture);
            }
        }
        
        internal static string Login_Button {
            get {
                return ResourceManager.GetString("Login_Button", resourceCulture);
            }
        }
        
        internal static string Login_CompanyCode {
            get {
                return ResourceManager.GetString("Login_CompanyCode", resourceCulture);
            }
        }
        
        internal static string Login_CompanyCode_wmk {
            get {
                return ResourceManager.GetString("Login_CompanyCode_wmk", resourceCulture);
            }
        }
        
        internal static string Login_Domain {
            get {
                return ResourceManager.GetString("Login_Domain", resourceCulture);
            }
        }
        
        internal static string Login_Domain_wmk {
            get {
                return ResourceManager.GetString("Login_Domain_wmk", resourceCulture);
            }
        }
        
        internal static string Login_Language {
            get {
                return ResourceManager.GetString("Login_Language", resourceCulture);
            }
        }
        
        internal static string Login_NotificationStatus {
            get {
                return ResourceManager.GetString("Login_NotificationStatus", resourceCulture);
            }
        }
        
        internal static string Login_NotificationStatus2 {
            get {
                return ResourceManager.GetString("Login_NotificationStatus2", resourceCulture);
            }
        }
        
        internal static string Login_Password {
            get {
                return ResourceManager.GetString("Login_Password", resourceCulture);
            }
        }
        
        internal static string Login_Password_wmk {
            get {
                return ResourceManager.GetString("Login_Password_wmk", resourceCulture);
            }
        }
        
        internal static string Login_Username {
            get {
                return ResourceManager.GetString("Login_Username", resourceCulture);
            }
        }
        
        internal static string Login_Username_wmk {
            get {
                return ResourceManager.GetString("Login_Username_wmk", resourceCulture);
            }
        }
        
        internal static string Login_Version {
            get {
                return ResourceManager.GetString("Login_Version", resourceCulture);
            }
        }
        
        internal static string MainMenu_Activities {
            get {
                return ResourceManager.GetString("MainMenu_Activities", resourceCulture);
            }
        }
        
        internal static string MainMenu_Category_path_activities {
            get {
                return ResourceManager.GetString("MainMenu_Category_path_activities", resourceCulture);
            }
        }
        
        internal static string MainMenu_Category_path_browser {
            get {
                return ResourceManager.GetString("MainMenu_Category_path_browser", resourceCulture);
            }
        }
        
        internal static string MainMenu_Category_path_documents {
            get {
                return ResourceManager.GetString("MainMenu_Category_path_documents", resourceCulture);
            }
        }
        
        internal static string MainMenu_Category_path_messages {
            get {
                return ResourceManager.GetString("MainMenu_Category_path_messages", resourceCulture);
            }
        }
        
        internal static string MainMenu_Category_path_spare_parts {
            get {
                return ResourceManager.GetString("MainMenu_Category_path_spare_parts", resourceCulture);
            }
        }
        
        internal static string MainMenu_Category_path_status {
            get {
                return ResourceManager.GetString("MainMenu_Category_path_status", resourceCulture);
            }
        }
        
        internal static string MainMenu_Documents {
            get {
                return ResourceManager.GetString("MainMenu_Documents", resourceCulture);
            }
        }
        
        internal static string MainMenu_Logout {
            get {
                return ResourceManager.GetString("MainMenu_Logout", resourceCulture);
            }
        }
        
        internal static string MainMenu_Logout_and_go_to_store {
            get {
                return ResourceManager.GetString("MainMenu_Logout_and_go_to_store", resourceCulture);
            }
        }
        
        internal static string MainMenu_Messages {
            get {
                return ResourceManager.GetString("MainMenu_Messages", resourceCulture);
            }
        }
        
        internal static string MainMenu_QrCode {
            get {
                return ResourceManager.GetString("MainMenu_QrCode", resourceCulture);
            }
        }
        
        internal static string MainMenu_QrCode_default_text {
            get {
                return ResourceManager.GetString("MainMenu_QrCode_default_text", resourceCulture);
            }
        }
        
        internal static string MainMenu_QrCode_settings_helper {
            get {
                return ResourceManager.GetString("MainMenu_QrCode_settings_helper", resourceCulture);
            }
        }
        
        internal static string MainMenu_SparePart {
            get {
                return ResourceManager.GetString("MainMenu_SparePart", resourceCulture);
            }
        }
        
        internal static string MainMenu_Status {
            get {
                return ResourceManager.GetString("MainMenu_Status", resourceCulture);
            }
        }
        
        internal static string MainMenu_VideoTutorial {
            get {
                return ResourceManager.GetString("MainMenu_VideoTutorial", resourceCulture);
            }
        }
        
        internal static string MenuActivity_hist_activity {
            get {
                return ResourceManager.GetString("MenuActivity_hist_activity", resourceCulture);
            }
        }
        
        internal static string MenuActivity_new_activity {
            get {
                return ResourceManager.GetString("MenuActivity_new_activity", resourceCulture);
            }
        }
        
        internal static string MenuActivity_path_activities {
            get {
                return ResourceManager.GetString("MenuActivity_path_activities", resourceCulture);
            }
        }
        
        internal static string MenuActivity_path_activity_history {
            get {
                return ResourceManager.GetString("MenuActivity_path_activity_history", resourceCulture);
            }
        }
        
        internal static string MenuActivity_path_new_activity {
            get {
                return ResourceManager.GetString("MenuActivity_path_new_activity", resourceCulture);
            }
        }
        
        internal static string MenuActivity_path_new_ticket_activity {
            get {
                return ResourceManager.GetString("MenuActivity_path_new_ticket_activity", resourceCulture);
            }
        }
        
        internal static string MenuActivity_pending_activity {
            get {
                return ResourceManager.GetString("MenuActivity_pending_activity", resourceCulture);
            }
        }
        
        internal static string MenuConfig_add_edit_company {
            get {
                return ResourceManager.GetString("MenuConfig_add_edit_company", resourceCulture);
            }
        }
        
        internal static string MenuConfig_add_edit_company_wmk {
            get {
                return ResourceManager.GetString("MenuConfig_add_edit_company_wmk", resourceCulture);
            }
        }
        
        internal static string MenuConfig_compress_img {
            get {
                return ResourceManager.GetString("MenuConfig_compress_img", resourceCulture);
            }
        }
        
        internal static string MenuConfig_domain {
            get {
                return ResourceManager.GetString("MenuConfig_domain", resourceCulture);
            }
        }
        
        internal static string MenuConfig_domain_wmk {
            get {
                return ResourceManager.GetString("MenuConfig_domain_wmk", resourceCulture);
            }
        }
        
        internal static string MenuConfig_url_wmk {
            get {
                return ResourceManager.GetString("MenuConfig_url_wmk", resourceCulture);
            }
        }
        
        internal static string MenuConfig_ws_url_local {
            get {
                return ResourceManager.GetString("MenuConfig_ws_url_local", resourceCulture);
            }
        }
        
        internal static string MenuConfig_ws_url_remote {
            get {
                return ResourceManager.GetString("MenuConfig_ws_url_remote", resourceCulture);
            }
        }
        
        internal static string MenuConfig_zip_no {
            get {
                return ResourceManager.GetString("MenuConfig_zip_no", resourceCulture);
            }
        }
        
        internal static string MenuConfig_zip_yes {
            get {
                return ResourceManager.GetString("MenuConfig_zip_yes", resourceCulture);
            }
        }
        
        internal static string MenuStatus_path_create_warning {
            get {
                return ResourceManager.GetString("MenuStatus_path_create_warning", resourceCulture);
            }
        }
        
        internal static string MenuStatus_path_plc_status {
            get {
                return ResourceManager.GetString("MenuStatus_path_plc_status", resourceCulture);
            }
        }
        
        internal static string MenuStatus_path_plc_test {
            get {
                return ResourceManager.GetString("MenuStatus_path_plc_test", resourceCulture);
            }
        }
        
        internal static string MenuStatus_path_rides_wakeup {
            get {
                return ResourceManager.GetString("MenuStatus_path_rides_wakeup", resourceCulture);
            }
        }
        
        internal static string MessageCommon_select_all_subjects {
            get {
                return ResourceManager.GetString("MessageCommon_select_all_subjects", resourceCulture);
            }
        }
        
        internal static string MessageCommon_select_subjects {
            get {
                return ResourceManager.GetString("MessageCommon_select_subjects", resourceCulture);
            }
        }
        
        internal static string MessageNew_message_wmk {
            get {
                return ResourceManager.GetString("MessageNew_message_wmk", resourceCulture);
            }
        }
        
        internal static string MessageNew_object_wmk {
            get {
                return ResourceManager.GetString("MessageNew_object_wmk", resourceCulture);
            }
        }
        
        internal static string MessageNew_send_to {
            get {
                return ResourceManager.GetString("MessageNew_send_to", resourceCulture);
            }
        }
        
        internal static string MessagesInOut_add_new_comment {
            get {
                return ResourceManager.GetString("MessagesInOut_add_new_comment", resourceCulture);
            }
        }
        
        internal static string MessagesInOut_button_discussions {
            get {
                return ResourceManager.GetString("MessagesInOut_button_discussions", resourceCulture);
            }
        }
        
        internal static string MessagesInOut_button_forum {
            get {
                return ResourceManager.GetString("MessagesInOut_button_forum", resourceCulture);
            }
        }
        
        internal static string MessageView_add_new_message {
            get {
                return ResourceManager.GetString("MessageView_add_new_message", resourceCulture);
            }
        }
        
        internal static string Mgs_ActivityAttachment_no_add_file_to_activity_detail {
            get {
                return ResourceManager.GetString("Mgs_ActivityAttachment_no_add_file_to_activity_detail", resourceCulture);
            }
        }
        
        internal static string Mgs_ActivityAttachment_no_add_file_to_hist {
            get {
                return ResourceManager.GetString("Mgs_ActivityAttachment_no_add_file_to_hist", resourceCulture);
            }
        }
        
        internal static string ModalPopup_description {
            get {
                return ResourceManager.GetString("ModalPopup_description", resourceCulture);
            }
        }
        
        internal static string ModalPopup_step_name {
            get {
                return ResourceManager.GetString("ModalPopup_step_name", resourceCulture);
            }
        }
        
        internal static string Msg_ActivitiesDetails_activity_not_scheduled_for_today {
            get {
                return ResourceManager.GetString("Msg_ActivitiesDetails_activity_not_scheduled_for_today", resourceCulture);
            }
        }
        
        internal static string Msg_ActivitiesDetails_spare_parts_not_managed_for_category {
            get {
                return ResourceManager.GetString("Msg_ActivitiesDetails_spare_parts_not_managed_for_category", resourceCulture);
            }
        }
        
        internal static string Msg_ActivitiesDetails_want_to_execute_activity {
            get {
                return ResourceManager.GetString("Msg_ActivitiesDetails_want_to_execute_activity", resourceCulture);
            }
        }
        
        internal static string Msg_ActivitiesPending_sync_activities_pending {
            get {
                return ResourceManager.GetString("Msg_ActivitiesPending_sync_activities_pending", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityAttachment_do_you_want_delete {
            get {
                return ResourceManager.GetString("Msg_ActivityAttachment_do_you_want_delete", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_activity_cannot_be_finished {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_activity_cannot_be_finished", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_all_step_must_valorized {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_all_step_must_valorized", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_conflict_detected {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_conflict_detected", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_do_want_finish_activity {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_do_want_finish_activity", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_error_add_new_steplist {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_error_add_new_steplist", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_error_during_generate_new_step {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_error_during_generate_new_step", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_measure_is_required {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_measure_is_required", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_no_item_to_show {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_no_item_to_show", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_query_data_in_progress {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_query_data_in_progress", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_step_already_set_from_other_user {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_step_already_set_from_other_user", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_step_already_set_from_other_user_not_null {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_step_already_set_from_other_user_not_null", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_step_already_set_from_other_user_request {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_step_already_set_from_other_user_request", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_step_conflict_admin_to_resolve {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_step_conflict_admin_to_resolve", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_step_conflict_other_user {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_step_conflict_other_user", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_step_conflict_server_request_to_proceed {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_step_conflict_server_request_to_proceed", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_step_deleted_from_admin {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_step_deleted_from_admin", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_step_require_measure {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_step_require_measure", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_step_require_photo {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_step_require_photo", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_steps_must_valorized {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_steps_must_valorized", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_steps_require_measure {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_steps_require_measure", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_steps_require_photo {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_steps_require_photo", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityExecute_want_pause_activity {
            get {
                return ResourceManager.GetString("Msg_ActivityExecute_want_pause_activity", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_activity_created {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_activity_created", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_create_activity_question {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_create_activity_question", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_create_activity_ticket_question {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_create_activity_ticket_question", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_create_alert_message {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_create_alert_message", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_create_alert_title {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_create_alert_title", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_create_and_execute_activity_question {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_create_and_execute_activity_question", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_finish_activity_question {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_finish_activity_question", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_finish_alert_message {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_finish_alert_message", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_finish_alert_title {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_finish_alert_title", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_pause_activity_question {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_pause_activity_question", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_pause_alert_message {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_pause_alert_message", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_pause_alert_title {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_pause_alert_title", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_ticket_created {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_ticket_created", resourceCulture);
            }
        }
        
        internal static string Msg_ActivityNew_ticket_not_created {
            get {
                return ResourceManager.GetString("Msg_ActivityNew_ticket_not_created", resourceCulture);
            }
        }
        
        internal static string Msg_AlertDialog_please_wait {
            get {
                return ResourceManager.GetString("Msg_AlertDialog_please_wait", resourceCulture);
            }
        }
        
        internal static string Msg_Attachment_camera_error {
            get {
                return ResourceManager.GetString("Msg_Attachment_camera_error", resourceCulture);
            }
        }
        
        internal static string Msg_Attachment_download_scheduled {
            get {
                return ResourceManager.GetString("Msg_Attachment_download_scheduled", resourceCulture);
            }
        }
        
        internal static string Msg_Attachment_local_missing {
            get {
                return ResourceManager.GetString("Msg_Attachment_local_missing", resourceCulture);
            }
        }
        
        internal static string Msg_Attachment_remote_missing {
            get {
                return ResourceManager.GetString("Msg_Attachment_remote_missing", resourceCulture);
            }
        }
        
        internal static string Msg_AudioRecorder_audio_discharged {
            get {
                return ResourceManager.GetString("Msg_AudioRecorder_audio_discharged", resourceCulture);
            }
        }
        
        internal static string Msg_CommonActivity_load_older_activities {
            get {
                return ResourceManager.GetString("Msg_CommonActivity_load_older_activities", resourceCulture);
            }
        }
        
        internal static string Msg_Config_company_added {
            get {
                return ResourceManager.GetString("Msg_Config_company_added", resourceCulture);
            }
        }
        
        internal static string Msg_Config_company_already_inserted {
            get {
                return ResourceManager.GetString("Msg_Config_company_already_inserted", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_add_new_step_message {
            get {
                return ResourceManager.GetString("Msg_CustomStep_add_new_step_message", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_add_new_step_title {
            get {
                return ResourceManager.GetString("Msg_CustomStep_add_new_step_title", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_cannot_remove_file {
            get {
                return ResourceManager.GetString("Msg_CustomStep_cannot_remove_file", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_cannot_remove_image {
            get {
                return ResourceManager.GetString("Msg_CustomStep_cannot_remove_image", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_cannot_work_on_file {
            get {
                return ResourceManager.GetString("Msg_CustomStep_cannot_work_on_file", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_cannot_work_on_image {
            get {
                return ResourceManager.GetString("Msg_CustomStep_cannot_work_on_image", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_confirm_ignore_step_creation {
            get {
                return ResourceManager.GetString("Msg_CustomStep_confirm_ignore_step_creation", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_confirm_remove_reference {
            get {
                return ResourceManager.GetString("Msg_CustomStep_confirm_remove_reference", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_data_save_or_not {
            get {
                return ResourceManager.GetString("Msg_CustomStep_data_save_or_not", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_edit_step_message {
            get {
                return ResourceManager.GetString("Msg_CustomStep_edit_step_message", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_edit_step_title {
            get {
                return ResourceManager.GetString("Msg_CustomStep_edit_step_title", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_file_not_exist {
            get {
                return ResourceManager.GetString("Msg_CustomStep_file_not_exist", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_image_not_exist {
            get {
                return ResourceManager.GetString("Msg_CustomStep_image_not_exist", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_no_delete_downloaded_from_server {
            get {
                return ResourceManager.GetString("Msg_CustomStep_no_delete_downloaded_from_server", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_no_file_to_cancel {
            get {
                return ResourceManager.GetString("Msg_CustomStep_no_file_to_cancel", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_remark_is_mandatory {
            get {
                return ResourceManager.GetString("Msg_CustomStep_remark_is_mandatory", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_select_picture {
            get {
                return ResourceManager.GetString("Msg_CustomStep_select_picture", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_title_not_changed {
            get {
                return ResourceManager.GetString("Msg_CustomStep_title_not_changed", resourceCulture);
            }
        }
        
        internal static string Msg_CustomStep_title_not_empty {
            get {
                return ResourceManager.GetString("Msg_CustomStep_title_not_empty", resourceCulture);
            }
        }
        
        internal static string Msg_FirmDigitale_insert_name {
            get {
                return ResourceManager.GetString("Msg_FirmDigitale_insert_name", resourceCulture);
            }
        }
        
        internal static string Msg_FirmDigitale_no_signature_saved {
            get {
                return ResourceManager.GetString("Msg_FirmDigitale_no_signature_saved", resourceCulture);
            }
        }
        
        internal static string Msg_FirmDigitale_signature_saved {
            get {
                return ResourceManager.GetString("Msg_FirmDigitale_signature_saved", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_all_fields_mandatory {
            get {
                return ResourceManager.GetString("Msg_Generic_all_fields_mandatory", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_attention {
            get {
                return ResourceManager.GetString("Msg_Generic_attention", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_busy {
            get {
                return ResourceManager.GetString("Msg_Generic_busy", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_changed_data {
            get {
                return ResourceManager.GetString("Msg_Generic_changed_data", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_changed_data_request {
            get {
                return ResourceManager.GetString("Msg_Generic_changed_data_request", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_confirmation {
            get {
                return ResourceManager.GetString("Msg_Generic_confirmation", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_data_not_available {
            get {
                return ResourceManager.GetString("Msg_Generic_data_not_available", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_data_saved {
            get {
                return ResourceManager.GetString("Msg_Generic_data_saved", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_delete_data_from_device {
            get {
                return ResourceManager.GetString("Msg_Generic_delete_data_from_device", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_do_you_want_to_continue {
            get {
                return ResourceManager.GetString("Msg_Generic_do_you_want_to_continue", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_download_from_server {
            get {
                return ResourceManager.GetString("Msg_Generic_download_from_server", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_downloading_file {
            get {
                return ResourceManager.GetString("Msg_Generic_downloading_file", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_error {
            get {
                return ResourceManager.GetString("Msg_Generic_error", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_invalid_id {
            get {
                return ResourceManager.GetString("Msg_Generic_invalid_id", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_PARAM_downloading_file {
            get {
                return ResourceManager.GetString("Msg_Generic_PARAM_downloading_file", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_PARAM_uploading_file {
            get {
                return ResourceManager.GetString("Msg_Generic_PARAM_uploading_file", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_please_wait {
            get {
                return ResourceManager.GetString("Msg_Generic_please_wait", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_please_wait_saving {
            get {
                return ResourceManager.GetString("Msg_Generic_please_wait_saving", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_please_wait_while_decrypting {
            get {
                return ResourceManager.GetString("Msg_Generic_please_wait_while_decrypting", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_querying_data_from_DB {
            get {
                return ResourceManager.GetString("Msg_Generic_querying_data_from_DB", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_retrieving {
            get {
                return ResourceManager.GetString("Msg_Generic_retrieving", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_sure_to_cancel {
            get {
                return ResourceManager.GetString("Msg_Generic_sure_to_cancel", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_sure_to_remove_file {
            get {
                return ResourceManager.GetString("Msg_Generic_sure_to_remove_file", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_sure_to_remove_photo {
            get {
                return ResourceManager.GetString("Msg_Generic_sure_to_remove_photo", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_unexpected_error {
            get {
                return ResourceManager.GetString("Msg_Generic_unexpected_error", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_updating_activities {
            get {
                return ResourceManager.GetString("Msg_Generic_updating_activities", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_warning {
            get {
                return ResourceManager.GetString("Msg_Generic_warning", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_warning_message_exception {
            get {
                return ResourceManager.GetString("Msg_Generic_warning_message_exception", resourceCulture);
            }
        }
        
        internal static string Msg_Generic_warning_too_many_items_to_display {
            get {
                return ResourceManager.GetString("Msg_Generic_warning_too_many_items_to_display", resourceCulture);
            }
        }
        
        internal static string Msg_ImageFullScreeen_no_modify_file {
            get {
                return ResourceManager.GetString("Msg_ImageFullScreeen_no_modify_file", resourceCulture);
            }
        }
        
        internal static string Msg_InputSpareParts_insert_valid_numeric_value {
            get {
                return ResourceManager.GetString("Msg_InputSpareParts_insert_valid_numeric_value", resourceCulture);
            }
        }
        
        internal static string Msg_InputSpareParts_select_warehouse {
            get {
                return ResourceManager.GetString("Msg_InputSpareParts_select_warehouse", resourceCulture);
            }
        }
        
        internal static string Msg_Login_access_denied {
            get {
                return ResourceManager.GetString("Msg_Login_access_denied", resourceCulture);
            }
        }
        
        internal static string Msg_Login_account_temporarily_suspended {
            get {
                return ResourceManager.GetString("Msg_Login_account_temporarily_suspended", resourceCulture);
            }
        }
        
        internal static string Msg_Login_another_session_active {
            get {
                return ResourceManager.GetString("Msg_Login_another_session_active", resourceCulture);
            }
        }
        
        internal static string Msg_Login_client_out_of_date {
            get {
                return ResourceManager.GetString("Msg_Login_client_out_of_date", resourceCulture);
            }
        }
        
        internal static string Msg_Login_client_out_of_date_on_premise {
            get {
                return ResourceManager.GetString("Msg_Login_client_out_of_date_on_premise", resourceCulture);
            }
        }
        
        internal static string Msg_Login_config_many_brand_icon {
            get {
                return ResourceManager.GetString("Msg_Login_config_many_brand_icon", resourceCulture);
            }
        }
        
        internal static string Msg_Login_config_many_login_files {
            get {
                return ResourceManager.GetString("Msg_Login_config_many_login_files", resourceCulture);
            }
        }
        
        internal static string Msg_Login_config_not_found {
            get {
                return ResourceManager.GetString("Msg_Login_config_not_found", resourceCulture);
            }
        }
        
        internal static string Msg_Login_cultureinfo_not_found {
            get {
                return ResourceManager.GetString("Msg_Login_cultureinfo_not_found", resourceCulture);
            }
        }
        
        internal static string Msg_Login_device_not_enabled {
            get {
                return ResourceManager.GetString("Msg_Login_device_not_enabled", resourceCulture);
            }
        }
        
        internal static string Msg_Login_device_not_enabled_message {
            get {
                return ResourceManager.GetString("Msg_Login_device_not_enabled_message", resourceCulture);
            }
        }
        
        internal static string Msg_Login_disk_is_running_out {
            get {
                return ResourceManager.GetString("Msg_Login_disk_is_running_out", resourceCulture);
            }
        }
        
        internal static string Msg_Login_disk_space_full {
            get {
                return ResourceManager.GetString("Msg_Login_disk_space_full", resourceCulture);
            }
        }
        
        internal static string Msg_Login_first_initialization_error_message {
            get {
                return ResourceManager.GetString("Msg_Login_first_initialization_error_message", resourceCulture);
            }
        }
        
        internal static string Msg_Login_first_initialization_error_title {
            get {
                return ResourceManager.GetString("Msg_Login_first_initialization_error_title", resourceCulture);
            }
        }
        
        internal static string Msg_Login_firt_init_no_network {
            get {
                return ResourceManager.GetString("Msg_Login_firt_init_no_network", resourceCulture);
            }
        }
        
        internal static string Msg_Login_firt_init_server_unavailable {
            get {
                return ResourceManager.GetString("Msg_Login_firt_init_server_unavailable", resourceCulture);
            }
        }
        
        internal static string Msg_Login_go_to_store {
            get {
                return ResourceManager.GetString("Msg_Login_go_to_store", resourceCulture);
            }
        }
        
        internal static string Msg_Login_incorrect_device {
            get {
                return ResourceManager.GetString("Msg_Login_incorrect_device", resourceCulture);
            }
        }
        
        internal static string Msg_Login_incorrect_device_message {
            get {
                return ResourceManager.GetString("Msg_Login_incorrect_device_message", resourceCulture);
            }
        }
        
        internal static string Msg_Login_invalid_credential {
            get {
                return ResourceManager.GetString("Msg_Login_invalid_credential", resourceCulture);
            }
        }
        
        internal static string Msg_Login_locale_not_found {
            get {
                return ResourceManager.GetString("Msg_Login_locale_not_found", resourceCulture);
            }
        }
        
        internal static string Msg_Login_opera_expired {
            get {
                return ResourceManager.GetString("Msg_Login_opera_expired", resourceCulture);
            }
        }
        
        internal static string Msg_Login_selected_language_not_found {
            get {
                return ResourceManager.GetString("Msg_Login_selected_language_not_found", resourceCulture);
            }
        }
        
        internal static string Msg_Login_unexpected_error {
            get {
                return ResourceManager.GetString("Msg_Login_unexpected_error", resourceCulture);
            }
        }
        
        internal static string Msg_Login_warning_time_settings {
            get {
                return ResourceManager.GetString("Msg_Login_warning_time_settings", resourceCulture);
            }
        }
        
        internal static string Msg_Main_OperaSlogan {
            get {
                return ResourceManager.GetString("Msg_Main_OperaSlogan", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_another_session_active {
            get {
                return ResourceManager.GetString("Msg_MainMenu_another_session_active", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_client_out_of_date {
            get {
                return ResourceManager.GetString("Msg_MainMenu_client_out_of_date", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_google_play_services_missing {
            get {
                return ResourceManager.GetString("Msg_MainMenu_google_play_services_missing", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_google_play_services_require_update {
            get {
                return ResourceManager.GetString("Msg_MainMenu_google_play_services_require_update", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_network_not_available {
            get {
                return ResourceManager.GetString("Msg_MainMenu_network_not_available", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_nfc_already_linked {
            get {
                return ResourceManager.GetString("Msg_MainMenu_nfc_already_linked", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_qrcode_already_linked {
            get {
                return ResourceManager.GetString("Msg_MainMenu_qrcode_already_linked", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_qrcode_not_found {
            get {
                return ResourceManager.GetString("Msg_MainMenu_qrcode_not_found", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_qrcode_not_read {
            get {
                return ResourceManager.GetString("Msg_MainMenu_qrcode_not_read", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_qrcode_not_valid {
            get {
                return ResourceManager.GetString("Msg_MainMenu_qrcode_not_valid", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_server_not_available {
            get {
                return ResourceManager.GetString("Msg_MainMenu_server_not_available", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_session_closing {
            get {
                return ResourceManager.GetString("Msg_MainMenu_session_closing", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_waiting_db_sync {
            get {
                return ResourceManager.GetString("Msg_MainMenu_waiting_db_sync", resourceCulture);
            }
        }
        
        internal static string Msg_MainMenu_waiting_file_sync {
            get {
                return ResourceManager.GetString("Msg_MainMenu_waiting_file_sync", resourceCulture);
            }
        }
        
        internal static string Msg_Menu_press_back_to_exit {
            get {
                return ResourceManager.GetString("Msg_Menu_press_back_to_exit", resourceCulture);
            }
        }
        
        internal static string Msg_MessageNew_error_retry_cancel {
            get {
                return ResourceManager.GetString("Msg_MessageNew_error_retry_cancel", resourceCulture);
            }
        }
        
        internal static string Msg_MessageNew_missing_data {
            get {
                return ResourceManager.GetString("Msg_MessageNew_missing_data", resourceCulture);
            }
        }
        
        internal static string Msg_MessageNew_missing_recipient {
            get {
                return ResourceManager.GetString("Msg_MessageNew_missing_recipient", resourceCulture);
            }
        }
        
        internal static string Msg_MessageNew_missing_text {
            get {
                return ResourceManager.GetString("Msg_MessageNew_missing_text", resourceCulture);
            }
        }
        
        internal static string Msg_MessageNew_missing_text_recipient {
            get {
                return ResourceManager.GetString("Msg_MessageNew_missing_text_recipient", resourceCulture);
            }
        }
        
        internal static string Msg_MessagesInOut_error_loading_messages {
            get {
                return ResourceManager.GetString("Msg_MessagesInOut_error_loading_messages", resourceCulture);
            }
        }
        
        internal static string Msg_MessagesInOut_error_message_not_created {
            get {
                return ResourceManager.GetString("Msg_MessagesInOut_error_message_not_created", resourceCulture);
            }
        }
        
        internal static string Msg_MessagesInOut_load_older {
            get {
                return ResourceManager.GetString("Msg_MessagesInOut_load_older", resourceCulture);
            }
        }
        
        internal static string Msg_MessagesInOut_message_sent {
            get {
                return ResourceManager.GetString("Msg_MessagesInOut_message_sent", resourceCulture);
            }
        }
        
        internal static string Msg_MessagesView_load_older_message {
            get {
                return ResourceManager.GetString("Msg_MessagesView_load_older_message", resourceCulture);
            }
        }
        
        internal static string Msg_NavigationInFolder_proceed_deleting_items {
            get {
                return ResourceManager.GetString("Msg_NavigationInFolder_proceed_deleting_items", resourceCulture);
            }
        }
        
        internal static string Msg_NavigationInSparePart_empty_by_qrcode {
            get {
                return ResourceManager.GetString("Msg_NavigationInSparePart_empty_by_qrcode", resourceCulture);
            }
        }
        
        internal static string Msg_PdfViewer_confirm_ignore_save_pdf_modification {
            get {
                return ResourceManager.GetString("Msg_PdfViewer_confirm_ignore_save_pdf_modification", resourceCulture);
            }
        }
        
        internal static string Msg_PlcAlarm_create_straordinary_activity {
            get {
                return ResourceManager.GetString("Msg_PlcAlarm_create_straordinary_activity", resourceCulture);
            }
        }
        
        internal static string Msg_PlcTest_want_punt_in_mode {
            get {
                return ResourceManager.GetString("Msg_PlcTest_want_punt_in_mode", resourceCulture);
            }
        }
        
        internal static string Msg_PlcWakeUp_connect_plc {
            get {
                return ResourceManager.GetString("Msg_PlcWakeUp_connect_plc", resourceCulture);
            }
        }
        
        internal static string Msg_PlcWakeUp_disconnect_plc {
            get {
                return ResourceManager.GetString("Msg_PlcWakeUp_disconnect_plc", resourceCulture);
            }
        }
        
        internal static string Msg_PlcWakeUp_run_plc {
            get {
                return ResourceManager.GetString("Msg_PlcWakeUp_run_plc", resourceCulture);
            }
        }
        
        internal static string Msg_ScheduledActivity_edit_scheduled_name_message {
            get {
                return ResourceManager.GetString("Msg_ScheduledActivity_edit_scheduled_name_message", resourceCulture);
            }
        }
        
        internal static string Msg_ScheduledActivity_edit_scheduled_name_title {
            get {
                return ResourceManager.GetString("Msg_ScheduledActivity_edit_scheduled_name_title", resourceCulture);
            }
        }
        
        internal static string Msg_ScheduledActivity_error_during_update_name {
            get {
                return ResourceManager.GetString("Msg_ScheduledActivity_error_during_update_name", resourceCulture);
            }
        }
        
        internal static string Msg_ScheduledActivity_scheduled_name_changed {
            get {
                return ResourceManager.GetString("Msg_ScheduledActivity_scheduled_name_changed", resourceCulture);
            }
        }
        
        internal static string Msg_ScheduledActivity_scheduled_name_not_changed {
            get {
                return ResourceManager.GetString("Msg_ScheduledActivity_scheduled_name_not_changed", resourceCulture);
            }
        }
        
        internal static string Msg_ScheduledActivity_scheduled_name_not_empty {
            get {
                return ResourceManager.GetString("Msg_ScheduledActivity_scheduled_name_not_empty", resourceCulture);
            }
        }
        
        internal static string Msg_SelectCategories_at_least_elements {
            get {
                return ResourceManager.GetString("Msg_SelectCategories_at_least_elements", resourceCulture);
            }
        }
        
        internal static string Msg_SelectCategories_no_more_than_elements {
            get {
                return ResourceManager.GetString("Msg_SelectCategories_no_more_than_elements", resourceCulture);
            }
        }
        
        internal static string NavigationFolder_created_new_file {
            get {
                return ResourceManager.GetString("NavigationFolder_created_new_file", resourceCulture);
            }
        }
        
        internal static string NavigationFolder_delete_data_from_device {
            get {
                return ResourceManager.GetString("NavigationFolder_delete_data_from_device", resourceCulture);
            }
        }
        
        internal static string NavigationFolder_download_from_server {
            get {
                return ResourceManager.GetString("NavigationFolder_download_from_server", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Asset_Found {
            get {
                return ResourceManager.GetString("NFCQRCODE_Asset_Found", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Asset_Not_Found {
            get {
                return ResourceManager.GetString("NFCQRCODE_Asset_Not_Found", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Button_Default_Action {
            get {
                return ResourceManager.GetString("NFCQRCODE_Button_Default_Action", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Empty_NFC_Tag {
            get {
                return ResourceManager.GetString("NFCQRCODE_Empty_NFC_Tag", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Link_Tag_Asset {
            get {
                return ResourceManager.GetString("NFCQRCODE_Link_Tag_Asset", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_NFC_Listening {
            get {
                return ResourceManager.GetString("NFCQRCODE_NFC_Listening", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_NFC_Not_Available {
            get {
                return ResourceManager.GetString("NFCQRCODE_NFC_Not_Available", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_NFC_Not_Enabled {
            get {
                return ResourceManager.GetString("NFCQRCODE_NFC_Not_Enabled", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_NFC_Not_Selected {
            get {
                return ResourceManager.GetString("NFCQRCODE_NFC_Not_Selected", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_NFC_Not_Supported {
            get {
                return ResourceManager.GetString("NFCQRCODE_NFC_Not_Supported", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_QRCODE_Not_Found {
            get {
                return ResourceManager.GetString("NFCQRCODE_QRCODE_Not_Found", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_QRCODE_Not_Selected {
            get {
                return ResourceManager.GetString("NFCQRCODE_QRCODE_Not_Selected", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Read_NFC {
            get {
                return ResourceManager.GetString("NFCQRCODE_Read_NFC", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Read_Qrcode_Label {
            get {
                return ResourceManager.GetString("NFCQRCODE_Read_Qrcode_Label", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Select_Asset {
            get {
                return ResourceManager.GetString("NFCQRCODE_Select_Asset", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Select_Asset_Desc {
            get {
                return ResourceManager.GetString("NFCQRCODE_Select_Asset_Desc", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Tag_Identifier_Label_Tag_Found {
            get {
                return ResourceManager.GetString("NFCQRCODE_Tag_Identifier_Label_Tag_Found", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Tag_Identifier_Label_Waiting {
            get {
                return ResourceManager.GetString("NFCQRCODE_Tag_Identifier_Label_Waiting", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Unlink_NFC {
            get {
                return ResourceManager.GetString("NFCQRCODE_Unlink_NFC", resourceCulture);
            }
        }
        
        internal static string NFCQRCODE_Unlink_QRCODE {
            get {
                return ResourceManager.GetString("NFCQRCODE_Unlink_QRCODE", resourceCulture);
            }
        }
        
        internal static string PdfViewer_file_is_protected_message {
            get {
                return ResourceManager.GetString("PdfViewer_file_is_protected_message", resourceCulture);
            }
        }
        
        internal static string PdfViewer_file_is_protected_title {
            get {
                return ResourceManager.GetString("PdfViewer_file_is_protected_title", resourceCulture);
            }
        }
        
        internal static string PdfViewer_invalid_pdf_file {
            get {
                return ResourceManager.GetString("PdfViewer_invalid_pdf_file", resourceCulture);
            }
        }
        
        internal static string Phase_update_attachment_visibility {
            get {
                return ResourceManager.GetString("Phase_update_attachment_visibility", resourceCulture);
            }
        }
        
        internal static string Phase_update_completed_activity_visibility {
            get {
                return ResourceManager.GetString("Phase_update_completed_activity_visibility", resourceCulture);
            }
        }
        
        internal static string Phase_update_pending_activity_visibility {
            get {
                return ResourceManager.GetString("Phase_update_pending_activity_visibility", resourceCulture);
            }
        }
        
        internal static string PlcAlarm_create_activity {
            get {
                return ResourceManager.GetString("PlcAlarm_create_activity", resourceCulture);
            }
        }
        
        internal static string PlcAlarm_no_plc {
            get {
                return ResourceManager.GetString("PlcAlarm_no_plc", resourceCulture);
            }
        }
        
        internal static string PlcAlarm_plc {
            get {
                return ResourceManager.GetString("PlcAlarm_plc", resourceCulture);
            }
        }
        
        internal static string PlcParamsDetails_description {
            get {
                return ResourceManager.GetString("PlcParamsDetails_description", resourceCulture);
            }
        }
        
        internal static string PlcStatus_date_alarm_format {
            get {
                return ResourceManager.GetString("PlcStatus_date_alarm_format", resourceCulture);
            }
        }
        
        internal static string PlcStatus_date_param_format {
            get {
                return ResourceManager.GetString("PlcStatus_date_param_format", resourceCulture);
            }
        }
        
        internal static string PlcStatusDetail_activities {
            get {
                return ResourceManager.GetString("PlcStatusDetail_activities", resourceCulture);
            }
        }
        
        internal static string PlcStatusDetail_alarm_body {
            get {
                return ResourceManager.GetString("PlcStatusDetail_alarm_body", resourceCulture);
            }
        }
        
        internal static string PlcStatusDetail_alarms {
            get {
                return ResourceManager.GetString("PlcStatusDetail_alarms", resourceCulture);
            }
        }
        
        internal static string PlcStatusDetail_no_signal {
            get {
                return ResourceManager.GetString("PlcStatusDetail_no_signal", resourceCulture);
            }
        }
        
        internal static string PlcStatusDetail_params {
            get {
                return ResourceManager.GetString("PlcStatusDetail_params", resourceCulture);
            }
        }
        
        internal static string PlcStatusDetail_real_time {
            get {
                return ResourceManager.GetString("PlcStatusDetail_real_time", resourceCulture);
            }
        }
        
        internal static string PlcTest_run_mode {
            get {
                return ResourceManager.GetString("PlcTest_run_mode", resourceCulture);
            }
        }
        
        internal static string PlcTest_test_mode {
            get {
                return ResourceManager.GetString("PlcTest_test_mode", resourceCulture);
            }
        }
        
        internal static string Popup_CustomStep_StepNameEmptyAlert {
            get {
                return ResourceManager.GetString("Popup_CustomStep_StepNameEmptyAlert", resourceCulture);
            }
        }
        
        internal static string Popup_SdCardPermission_ButtonCancel {
            get {
                return ResourceManager.GetString("Popup_SdCardPermission_ButtonCancel", resourceCulture);
            }
        }
        
        internal static string Popup_SdCardPermission_ButtonDevice {
            get {
                return ResourceManager.GetString("Popup_SdCardPermission_ButtonDevice", resourceCulture);
            }
        }
        
        internal static string Popup_SdCardPermission_ButtonSdCard {
            get {
                return ResourceManager.GetString("Popup_SdCardPermission_ButtonSdCard", resourceCulture);
            }
        }
        
        internal static string Popup_SdCardPermission_Message {
            get {
                return ResourceManager.GetString("Popup_SdCardPermission_Message", resourceCulture);
            }
        }
        
        internal static string Popup_SdCardPermission_Title {
            get {
                return ResourceManager.GetString("Popup_SdCardPermission_Title", resourceCulture);
            }
        }
        
        internal static string PopupMenu_appversion {
            get {
                return ResourceManager.GetString("PopupMenu_appversion", resourceCulture);
            }
        }
        
        internal static string PopupMenu_GCM_active {
            get {
                return ResourceManager.GetString("PopupMenu_GCM_active", resourceCulture);
            }
        }
        
        internal static string PopupMenu_GCM_not_active {
            get {
                return ResourceManager.GetString("PopupMenu_GCM_not_active", resourceCulture);
            }
        }
        
        internal static string PopupMenu_Instance {
            get {
                return ResourceManager.GetString("PopupMenu_Instance", resourceCulture);
            }
        }
        
        internal static string PopupMenu_park {
            get {
                return ResourceManager.GetString("PopupMenu_park", resourceCulture);
            }
        }
        
        internal static string PopupMenu_send_log {
            get {
                return ResourceManager.GetString("PopupMenu_send_log", resourceCulture);
            }
        }
        
        internal static string PopupMenu_user {
            get {
                return ResourceManager.GetString("PopupMenu_user", resourceCulture);
            }
        }
        
        internal static string SelectQueryLink_no_element_selected {
            get {
                return ResourceManager.GetString("SelectQueryLink_no_element_selected", resourceCulture);
            }
        }
        
        internal static string SparePart_filter_asset {
            get {
                return ResourceManager.GetString("SparePart_filter_asset", resourceCulture);
            }
        }
        
        internal static string SparePart_filter_generic {
            get {
                return ResourceManager.GetString("SparePart_filter_generic", resourceCulture);
            }
        }
        
        internal static string SparePart_filter_group_title {
            get {
                return ResourceManager.GetString("SparePart_filter_group_title", resourceCulture);
            }
        }
        
        internal static string SparePart_filter_item_title {
            get {
                return ResourceManager.GetString("SparePart_filter_item_title", resourceCulture);
            }
        }
        
        internal static string SparePart_filter_suggested {
            get {
                return ResourceManager.GetString("SparePart_filter_suggested", resourceCulture);
            }
        }
        
        internal static string SparePart_filter_used {
            get {
                return ResourceManager.GetString("SparePart_filter_used", resourceCulture);
            }
        }
        
        internal static string Step_header_fail {
            get {
                return ResourceManager.GetString("Step_header_fail", resourceCulture);
            }
        }
        
        internal static string Step_header_pass {
            get {
                return ResourceManager.GetString("Step_header_pass", resourceCulture);
            }
        }
        
        internal static string SyncFile_MessageUpdatingPostponed {
            get {
                return ResourceManager.GetString("SyncFile_MessageUpdatingPostponed", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_current_file_trasferred {
            get {
                return ResourceManager.GetString("SyncronizationPopup_current_file_trasferred", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_current_operation {
            get {
                return ResourceManager.GetString("SyncronizationPopup_current_operation", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_current_status {
            get {
                return ResourceManager.GetString("SyncronizationPopup_current_status", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_downloaded_files {
            get {
                return ResourceManager.GetString("SyncronizationPopup_downloaded_files", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_file_transfer {
            get {
                return ResourceManager.GetString("SyncronizationPopup_file_transfer", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_last_operation_complete {
            get {
                return ResourceManager.GetString("SyncronizationPopup_last_operation_complete", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_status_in_progress {
            get {
                return ResourceManager.GetString("SyncronizationPopup_status_in_progress", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_status_scheduled {
            get {
                return ResourceManager.GetString("SyncronizationPopup_status_scheduled", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_status_waiting_for_connection {
            get {
                return ResourceManager.GetString("SyncronizationPopup_status_waiting_for_connection", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_title {
            get {
                return ResourceManager.GetString("SyncronizationPopup_title", resourceCulture);
            }
        }
        
        internal static string SyncronizationPopup_uploaded_files {
            get {
                return ResourceManager.GetString("SyncronizationPopup_uploaded_files", resourceCulture);
            }
        }
        
        internal static string SyncStatus_last_error {
            get {
                return ResourceManager.GetString("SyncStatus_last_error", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_remove_spare_parts {
            get {
                return ResourceManager.GetString("SyncStatus_phase_remove_spare_parts", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_attachments {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_attachments", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_categories {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_categories", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_commit {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_commit", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_commit_ticket {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_commit_ticket", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_completed_activities {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_completed_activities", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_finalizing {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_finalizing", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_none {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_none", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_pendig_activities {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_pendig_activities", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_rides {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_rides", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_spare_parts {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_spare_parts", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_todo_activities {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_todo_activities", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_tools {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_tools", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_urgency_code {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_urgency_code", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_users {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_users", resourceCulture);
            }
        }
        
        internal static string SyncStatus_phase_update_warehouses {
            get {
                return ResourceManager.GetString("SyncStatus_phase_update_warehouses", resourceCulture);
            }
        }
        
        internal static string SyncStatus_title {
            get {
                return ResourceManager.GetString("SyncStatus_title", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_check_network {
            get {
                return ResourceManager.GetString("SyncSupportFile_check_network", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_completation_error {
            get {
                return ResourceManager.GetString("SyncSupportFile_completation_error", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_completation_ok {
            get {
                return ResourceManager.GetString("SyncSupportFile_completation_ok", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_current_filename {
            get {
                return ResourceManager.GetString("SyncSupportFile_current_filename", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_current_operation {
            get {
                return ResourceManager.GetString("SyncSupportFile_current_operation", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_db_complete {
            get {
                return ResourceManager.GetString("SyncSupportFile_db_complete", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_db_progress {
            get {
                return ResourceManager.GetString("SyncSupportFile_db_progress", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_establish_server_connection {
            get {
                return ResourceManager.GetString("SyncSupportFile_establish_server_connection", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_file_complete {
            get {
                return ResourceManager.GetString("SyncSupportFile_file_complete", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_file_progress {
            get {
                return ResourceManager.GetString("SyncSupportFile_file_progress", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_file_uploading_error {
            get {
                return ResourceManager.GetString("SyncSupportFile_file_uploading_error", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_file_uploading_ok {
            get {
                return ResourceManager.GetString("SyncSupportFile_file_uploading_ok", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_fragment_title {
            get {
                return ResourceManager.GetString("SyncSupportFile_fragment_title", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_initialization {
            get {
                return ResourceManager.GetString("SyncSupportFile_initialization", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_initialization_message {
            get {
                return ResourceManager.GetString("SyncSupportFile_initialization_message", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_operation_message {
            get {
                return ResourceManager.GetString("SyncSupportFile_operation_message", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_phase_cleaning {
            get {
                return ResourceManager.GetString("SyncSupportFile_phase_cleaning", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_phase_complete {
            get {
                return ResourceManager.GetString("SyncSupportFile_phase_complete", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_phase_none {
            get {
                return ResourceManager.GetString("SyncSupportFile_phase_none", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_phase_preparecompleted {
            get {
                return ResourceManager.GetString("SyncSupportFile_phase_preparecompleted", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_phase_preparedb {
            get {
                return ResourceManager.GetString("SyncSupportFile_phase_preparedb", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_phase_preparelogs {
            get {
                return ResourceManager.GetString("SyncSupportFile_phase_preparelogs", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_phase_sendcomplete {
            get {
                return ResourceManager.GetString("SyncSupportFile_phase_sendcomplete", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_phase_sendfiles {
            get {
                return ResourceManager.GetString("SyncSupportFile_phase_sendfiles", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_phase_zipdb {
            get {
                return ResourceManager.GetString("SyncSupportFile_phase_zipdb", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_phase_ziplog {
            get {
                return ResourceManager.GetString("SyncSupportFile_phase_ziplog", resourceCulture);
            }
        }
        
        internal static string SyncSupportFile_total_file_size {
            get {
                return ResourceManager.GetString("SyncSupportFile_total_file_size", resourceCulture);
            }
        }
        
        internal static string TextGeneric_write_on_image_date {
            get {
                return ResourceManager.GetString("TextGeneric_write_on_image_date", resourceCulture);
            }
        }
        
        internal static string TextGeneric_write_on_image_latitude {
            get {
                return ResourceManager.GetString("TextGeneric_write_on_image_latitude", resourceCulture);
            }
        }
        
        internal static string TextGeneric_write_on_image_longitude {
            get {
                return ResourceManager.GetString("TextGeneric_write_on_image_longitude", resourceCulture);
            }
        }
        
        internal static string TextGeneric_write_on_image_user {
            get {
                return ResourceManager.GetString("TextGeneric_write_on_image_user", resourceCulture);
            }
        }
        
        internal static string TimeFilter_last_month {
            get {
                return ResourceManager.GetString("TimeFilter_last_month", resourceCulture);
            }
        }
        
        internal static string TimeFilter_last_week {
            get {
                return ResourceManager.GetString("TimeFilter_last_week", resourceCulture);
            }
        }
        
        internal static string TimeFilter_next_30_days {
            get {
                return ResourceManager.GetString("TimeFilter_next_30_days", resourceCulture);
            }
        }
        
        internal static string TimeFilter_next_7_days {
            get {
                return ResourceManager.GetString("TimeFilter_next_7_days", resourceCulture);
            }
        }
        
        internal static string TimeFilter_old_activities {
            get {
                return ResourceManager.GetString("TimeFilter_old_activities", resourceCulture);
            }
        }
        
        internal static string TimeFilter_real_time {
            get {
                return ResourceManager.GetString("TimeFilter_real_time", resourceCulture);
            }
        }
        
        internal static string TimeFilter_select_date {
            get {
                return ResourceManager.GetString("TimeFilter_select_date", resourceCulture);
            }
        }
        
        internal static string TimeFilter_this_month {
            get {
                return ResourceManager.GetString("TimeFilter_this_month", resourceCulture);
            }
        }
        
        internal static string TimeFilter_this_week {
            get {
                return ResourceManager.GetString("TimeFilter_this_week", resourceCulture);
            }
        }
        
        internal static string TimeFilter_today {
            get {
                return ResourceManager.GetString("TimeFilter_today", resourceCulture);
            }
        }
        
        internal static string TimeFilter_until_now {
            get {
                return ResourceManager.GetString("TimeFilter_until_now", resourceCulture);
            }
        }
        
        internal static string TravelDetails_distance_trip {
            get {
                return ResourceManager.GetString("TravelDetails_distance_trip", resourceCulture);
            }
        }
        
        internal static string TravelDetails_expenses {
            get {
                return ResourceManager.GetString("TravelDetails_expenses", resourceCulture);
            }
        }
        
        internal static string TravelDetails_hour_trip_back {
            get {
                return ResourceManager.GetString("TravelDetails_hour_trip_back", resourceCulture);
            }
        }
        
        internal static string TravelDetails_hour_trip_going {
            get {
                return ResourceManager.GetString("TravelDetails_hour_trip_going", resourceCulture);
            }
        }
        
        internal static string TravelDetails_time_extra {
            get {
                return ResourceManager.GetString("TravelDetails_time_extra", resourceCulture);
            }
        }
        
        internal static string TravelDetails_time_spent {
            get {
                return ResourceManager.GetString("TravelDetails_time_spent", resourceCulture);
            }
        }
        
        internal static string TravelDetails_vehicle {
            get {
                return ResourceManager.GetString("TravelDetails_vehicle", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_dismiss {
            get {
                return ResourceManager.GetString("ButtonGeneric_dismiss", resourceCulture);
            }
        }
        
        internal static string ButtonGeneric_na {
            get {
                return ResourceManager.GetString("ButtonGeneric_na", resourceCulture);
            }
        }
        
        internal static string Common_Error {
            get {
                return ResourceManager.GetString("Common_Error", resourceCulture);
            }
        }
        
        internal static string Common_TimeFormat {
            get {
                return ResourceManager.GetString("Common_TimeFormat", resourceCulture);
            }
        }
        
        internal static string CustomOperation_tap_to_attach_file {
            get {
                return ResourceManager.GetString("CustomOperation_tap_to_attach_file", resourceCulture);
            }
        }
        
        internal static string CustomStep_control_image_required_message {
            get {
                return ResourceManager.GetString("CustomStep_control_image_required_message", resourceCulture);
            }
        }
        
        internal static string CustomStep_control_list_at_least_one_message {
            get {
                return ResourceManager.GetString("CustomStep_control_list_at_least_one_message", resourceCulture);
            }
        }
        
        internal static string CustomStep_control_required_message {
            get {
                return ResourceManager.GetString("CustomStep_control_required_message", resourceCulture);
            }
        }
        
        internal static string EditPropertiesDialog_Ok {
            get {
                return ResourceManager.GetString("EditPropertiesDialog_Ok", resourceCulture);
            }
        }
        
        internal static string ListStateEx_Item_Task_0 {
            get {
                return ResourceManager.GetString("ListStateEx_Item_Task_0", resourceCulture);
            }
        }
        
        internal static string ListStateEx_Item_Task_1 {
            get {
                return ResourceManager.GetString("ListStateEx_Item_Task_1", resourceCulture);
            }
        }
        
        internal static string ListStateEx_Item_Task_2 {
            get {
                return ResourceManager.GetString("ListStateEx_Item_Task_2", resourceCulture);
            }
        }
        
        internal static string ListStateEx_Item_Task_3 {
            get {
                return ResourceManager.GetString("ListStateEx_Item_Task_3", resourceCulture);
            }
        }
        
        internal static string ListStateEx_Item_Task_4 {
            get {
                return ResourceManager.GetString("ListStateEx_Item_Task_4", resourceCulture);
            }
        }
        
        internal static string ListStateEx_Item_Task_optional {
            get {
                return ResourceManager.GetString("ListStateEx_Item_Task_optional", resourceCulture);
            }
        }
        
        internal static string StepDetail_Description {
            get {
                return ResourceManager.GetString("StepDetail_Description", resourceCulture);
            }
        }
        
        internal static string StepDetail_Result {
            get {
                return ResourceManager.GetString("StepDetail_Result", resourceCulture);
            }
        }
        
        internal static string StepReferenceManager_step_mode_caller_custom_step {
            get {
                return ResourceManager.GetString("StepReferenceManager_step_mode_caller_custom_step", resourceCulture);
            }
        }
    }
}
