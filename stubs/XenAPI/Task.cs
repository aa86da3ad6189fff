// Stands in for the hypervisor SDK: the task of an asynchronous call, worked on the pool in the lab.
using System;
using Newtonsoft.Json;

namespace XenAPI
{
    public class Task
    {
        [JsonProperty]
        internal task_status_type status { get; set; }

        [JsonProperty]
        internal string result { get; set; }

        [JsonProperty]
        internal string[] error_info { get; set; }

        public static task_status_type get_status(Session session, string task)
        {
            return Lab.Read(session, lab => Lab.Get(lab.tasks, task).status);
        }

        public static string[] get_error_info(Session session, string task)
        {
            return Lab.Read(session, lab => Lab.Get(lab.tasks, task).error_info);
        }

        public static string get_result(Session session, string task)
        {
            return Lab.Read(session, lab => Lab.Get(lab.tasks, task).result);
        }

        public static void destroy(Session session, string task)
        {
            Lab.Change(session, lab =>
            {
                Lab.Get(lab.tasks, task);
                lab.tasks.Remove(task);
            });
        }

        /// <summary>
        /// Does the work at once and records a finished task: success with the work's object ref as
        /// result, or failure with the error (the work's changes are then not saved).
        /// </summary>
        internal static XenRef<Task> Run(Session session, Func<Lab, string> work)
        {
            Task task = new Task { status = task_status_type.success, result = "", error_info = new string[0] };
            try
            {
                string objectRef = Lab.Change(session, work);
                if (objectRef != null)
                {
                    task.result = "<value>" + objectRef + "</value>";
                }
            }
            catch (Failure failure)
            {
                task.status = task_status_type.failure;
                task.error_info = failure.ErrorDescription.ToArray();
            }
            return Lab.Change(session, lab =>
            {
                string taskRef = Lab.NewRef();
                lab.tasks[taskRef] = task;
                return new XenRef<Task>(taskRef);
            });
        }
    }
}
