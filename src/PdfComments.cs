using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using Paroxe.PdfRenderer;
using System.IO;
using UnityEngine;
using UnityEngine.UI;





// Основной класс, отвечающий за создание и сохранение комментария, а также для восстановления списка комментариев для определенной формы в XML файле.
public class PdfComment : MonoBehaviour
{
    /// <summary>
    /// Set by Stop_Start_Scroll and cleared by the next mouse press, so each press of "+" places
    /// one input field.
    /// </summary>
    bool is_button_pressed; // в данной переменной будет храниться информация, нажал ли пользователь кнопку добавления комментария
    public GameObject myPrefab; // объект комментария
    public GameObject button_zametka; //объект кнопки комментариия

    /// <summary>
    /// 1 means saved comments are still to be loaded. It drops to 0 once Update has looked for the
    /// document's saved file, so the file is read once, even when its list is empty.
    /// </summary>
    private int check = 1; // переменная для того чтобы проверить загружать ли комментарии из xml файла.

    [SerializeField] // данный атрибут нужен для того чтобы код мог ссылаться на указанный объект
    private PDFViewer PDFViewer;

    [SerializeField] // данный атрибут нужен для того чтобы код мог ссылаться на указанный объект
    private Transform PageContainer;
    private ClassCollection classcollection; //переменная класса для хранения всех комментариев и соответсвующим для них координат.
    
    private string namefile; //название открытого pdf файла.

    // в данном методе мы: 1) определяем класс ClassCollection (все необходимые комментарии в Xml файле для данной формы) 
    // 2) говорм, что пользователь изначально не нажал на кнопку, 3) при значении check=1 мы загрузим комментарии из Xml файла (определеяем в методе "Update()".
    // 4) наше название файла определяем в переменной namefile
    void Start()
    {
       
        // The list must exist before endinputedit adds to it, including when nothing has been
        // saved yet.
        classcollection = new ClassCollection();
        classcollection.listcollection = new List<ClassInput>();
       
        is_button_pressed = false;
        check = 1;
        // namefile is the name of the XML file under MyDocuments. Update keeps it in step with the
        // viewer.
        namefile = PDFViewer.FileName;
    }

    //данный метод вызывается когда пользователь закончил вводить комментарий.
    private void endinputedit(InputField input, GameObject uig)
    {
        Debug.Log("endinputedit yes");

        // создание объекта класса, вывод координат введеного комментария в консольку, а так же создание кнопки этого комментария. 
        ClassInput classinput = new ClassInput();
        // World position is stored, and it is later passed to Instantiate as a world position for
        // the button.
        classinput.x = input.transform.position.x;
        classinput.y = input.transform.position.y;
        classinput.comment = input.GetComponent<InputField>().text;
        Debug.Log("X" + classinput.x.ToString() + "Y" + classinput.y.ToString());
        classcollection.listcollection.Add(classinput);

      
        // The input field is replaced by a button at the same place. Clicking the button reopens
        // the field with the stored text.
        Destroy(uig);
        GameObject uiObj = Instantiate(button_zametka, new Vector2(classinput.x, classinput.y), Quaternion.identity);
        uiObj.transform.SetParent(this.PageContainer);
        uiObj.transform.localScale = new Vector3(1f, 1f, 1f);
        Debug.Log("X" + uiObj.transform.position.x.ToString() + "Y" + uiObj.transform.position.y.ToString());
        Button b = uiObj.GetComponent<Button>();
        // The reopened comment leaves the list; ending the edit adds it again with its new text.
        b.onClick.AddListener(() => { classcollection.listcollection.Remove(classinput); onEditComment(uiObj.transform.position, classinput.comment, uiObj); });
        Debug.Log("endinputedit end");
    }

    // открытие поля ввода для редактирования комментария по нажатию на его кнопку.
    public void onEditComment(Vector2 vector2, string comment, GameObject uibutton)
    {
        GameObject uiObj = Instantiate(myPrefab, vector2, Quaternion.identity);
        uiObj.transform.SetParent(this.PageContainer);
        uiObj.transform.localScale = new Vector3(1f, 1f, 1f);
        Debug.Log("X" + uiObj.transform.position.x.ToString() + "Y" + uiObj.transform.position.y.ToString());
        InputField input = uiObj.GetComponent<InputField>();
        // Each time editing ends, a new entry is added and the field is swapped for a button.
        input.onEndEdit.AddListener(delegate { endinputedit(input, uiObj); });
        input.GetComponent<InputField>().text = comment;
        Destroy(uibutton);



    }

    // метод для сохранения комментариев и координат в Xml файл. Если уже такой файл (с определенными именем) есть, то мы пеерзаписываем его.
    // если файла нет, то мы только создаем.
    public void Serialize(ClassCollection classcollection)
    {

        bool exists;
        // The old file is deleted first because OpenOrCreate does not truncate. Without the
        // delete, a shorter XML would leave trailing bytes of the previous content and break
        // deserialization.
        string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), namefile);
        exists = File.Exists(path);
        if (exists == true)
        {
            File.Delete(path);
        }

        XmlSerializer formatter = new XmlSerializer(typeof(ClassCollection));
        using (FileStream fs = new FileStream(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), namefile), FileMode.OpenOrCreate))
        {
            formatter.Serialize(fs, classcollection);
        }
    }
    /// <summary>
    /// Takes no argument, so it can be wired where the collection cannot be passed.
    /// </summary>
    public void Serialize1()
    {
        Serialize(classcollection);
    }

    // метод для создания кнопки комментария после захода в уже содержащуюся _ранее_ форму.
    public void OnlyShowComment(Vector2 vector2, string comment, GameObject uibutton)
    {

       
        Debug.Log("XY");
        GameObject uiObj = Instantiate(myPrefab, vector2, Quaternion.identity);
        uiObj.transform.SetParent(this.PageContainer);
        uiObj.transform.localScale = new Vector3(1f, 1f, 1f);
        
        InputField input = uiObj.GetComponent<InputField>();
        input.GetComponent<InputField>().text = comment;
        // Restored comments are shown read-only and get no onEndEdit listener, so opening them
        // adds nothing to the list.
        input.readOnly = true;
        Destroy(uibutton);



    }

    // из Xml файла вытаскиваем объект класса ClassCollection для того чтобы создать все кнопки после захода в форму.
    public ClassCollection Deserialize()
    {
        XmlSerializer formatter = new XmlSerializer(typeof(ClassCollection));

        // OpenOrCreate would create an empty file, and an empty file fails to deserialize. Update
        // calls this only after File.Exists.
        using (FileStream fs = new FileStream(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), namefile), FileMode.OpenOrCreate))
        using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
        {
            return (ClassCollection)formatter.Deserialize(reader);
        }

    }


    //В данном методе проверяем есть ли сохраненная форма совместно с комментариями по определенному названию. Создаем все кнопки с коментариями.
    //так же отслеживаем нажатие курсора на "+"(кнопка добавления комментариеев), создаем при необходимости поле ввода комментария.
    void Update()
    {
        // Another document starts with its own comments: the list is emptied and its saved file
        // is loaded.
        if (namefile != PDFViewer.FileName)
        {
            namefile = PDFViewer.FileName;
            check = 1;
            classcollection.listcollection = new List<ClassInput>();
        }

        bool exists;
        string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), namefile);

        // если мы уже посещали данную форму, то мы её ищем метод Exist и восстанавливаем все комментарии и кнопки для каждого комментария с помощью метода "Deserialize()"

        exists = File.Exists(path);

        if (exists == true && check != 0)
        {

            // Replaces the collection, so comments added afterwards join the loaded list and are
            // saved with it.
            classcollection = Deserialize();
            for (int i = 0; i < classcollection.listcollection.Count; i++)
            {
                Debug.Log("endinputedit yes");
                Vector2 pos = new Vector2(classcollection.listcollection[i].x, classcollection.listcollection[i].y);
                GameObject uiObj = Instantiate(button_zametka, pos, Quaternion.identity);

                string comment = classcollection.listcollection[i].comment;

                uiObj.transform.SetParent(this.PageContainer.transform);
                uiObj.transform.localScale = new Vector3(1f, 1f, 1f);
                Button b = uiObj.GetComponent<Button>();
                // pos and comment are locals of each iteration, so every listener keeps its own
                // values.
                b.onClick.AddListener(() => OnlyShowComment(pos, comment, uiObj));
                Debug.Log("endinputedit end");
                check = 0;

               
            }




        }
        check = 0;


        //отслеживаем нажатие курсора на "+"(кнопка добавления комментариеев), создаем при необходимости поле ввода комментария.

        if (is_button_pressed && Input.GetMouseButtonDown(0))

        {
            Vector2 pos = Vector2.zero;
            // Converts the click into local coordinates of this RectTransform. Parenting with
            // worldPositionStays false and then setting localPosition makes pos a local position,
            // overriding the world position given to Instantiate.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.gameObject.GetComponent<RectTransform>(), Input.mousePosition, Camera.main, out pos);

            GameObject uiObj = Instantiate(myPrefab, pos, Quaternion.identity);
            uiObj.transform.SetParent(this.gameObject.transform, false);
            uiObj.transform.localPosition = pos;



            is_button_pressed = false;

            uiObj.transform.localScale = new Vector3(1f, 1f, 1f);
            InputField input = uiObj.GetComponent<InputField>();
            input.onEndEdit.AddListener(delegate { endinputedit(input, uiObj); });
        }
    }
    /// <summary>
    /// Arms placement: the next mouse press anywhere creates an input field at that point.
    /// </summary>
    public void Stop_Start_Scroll()
    {
        is_button_pressed = true;
    }
}



// Класс ClassInput представляет все необходимые данные для создания или восстановления комментария (его координаты, содержание текста и т.д)
// используется для того, чтобы добавить в будущем множество комментариев для одного объекта класса ClassCollection (добавить всю информацию по отдельности для каждого отдельного комментария.

// Класс ClassCollection представлет всю информацию для каждой страницы:
public class ClassInput
{
    

    public float x;
    public float y;
    public string comment;
    
   
 
}

public class ClassCollection
{
    public List<ClassInput> listcollection;


}
