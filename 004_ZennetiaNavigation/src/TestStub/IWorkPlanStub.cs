/*
 * Test stub that holds a settable HOS service stub.
 */
namespace Zennetia.Navigation.TestStub
{
    public interface IWorkPlanStub
    {
        IHosServiceStub HosService { get; set; }
    }
}
