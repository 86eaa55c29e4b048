/*
 * Tab page that carries the examined object it was opened for and exposes that object's Sid for
 * lookups.
 */
using System.Windows.Controls;

using ALTool.ALService;



namespace ALTool.Examination

{
    class ExamineTabItem:TabItem

    {

        public string Sid { get { return AlObj.Sid; } }



        public ALObjData AlObj { get; set; }

        public ExamineTabItem(ALObjData alObj)

        {

            AlObj = alObj;

        }



    }





}
