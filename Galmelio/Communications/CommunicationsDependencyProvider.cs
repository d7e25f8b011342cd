/*
 * Registers the mail, SMS, meeting, event, template and task manager classes against their
 * interfaces, so each later resolve of an interface yields its paired class.
 */
using Galmelio.Communication.Managers;
using Galmelio.Communications.Managers.Events;
using Unibase.Dependency;

namespace Galmelio.Communications
{
    class CommunicationsDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IMailManager, MailManager>();
            container.RegisterType<ISmsManager, SmsManager>();
            container.RegisterType<IMeetingManager, MeetingManager>();
            container.RegisterType<IEventManager, EventManager>();
            container.RegisterType<ITemplateManager, TemplateManager>();
            // Managers. resolves to Galmelio.Communications.Managers, which picks that namespace's
            // task types over any same-named imported ones.
            container.RegisterType<Managers.ITaskManager, Managers.TaskManager>();
        }
    }
}
